// A plain stand-in for the Unity engine, not the engine: the frame loop, scene loading, time, input,
// camera, logging and quitting. Host is what the engine's player would do; the example drives it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> doomed = new List<Object>();

        /// <summary>The builder of each scene that SceneManager.LoadScene may load, by name.</summary>
        public static readonly Dictionary<string, System.Action> Scenes = new Dictionary<string, System.Action>();
        public static string Scene;
        public static bool QuitRequested;

        /// <summary>An object kept out of the scene, for Instantiate to clone.</summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name) { prefab = true };
        }

        /// <summary>
        /// One frame of dt seconds: Start of each component not yet started, in the order they were
        /// added, Update of each enabled one, physics and sound, then the destroys.
        /// </summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (!c.started && Running(c))
                {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            foreach (Component c in components.ToArray())
                if (c.started && Running(c)) Call(c, "Update");
            Physics2D.Step(dt);
            foreach (AudioSource source in components.OfType<AudioSource>()) source.Advance(dt);
            Input.EndFrame();
            Sweep();
        }

        /// <summary>Destroys every object, kept ones too, so that a new run starts from nothing.</summary>
        public static void Reset()
        {
            doomed.AddRange(objects);
            Sweep();
            Input.EndFrame();
            QuitRequested = false;
        }

        static bool Running(Component c)
        {
            return c is MonoBehaviour m && m.enabled && !c.Gone && c.gameObject.Live;
        }

        internal static void Call(Component c, string method, params object[] args)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, a script's exception is logged and the frame goes on.
                Debug.Log(e.InnerException);
            }
        }

        internal static void Sweep()
        {
            foreach (Object o in doomed)
            {
                o.destroyed = true;
                if (o is Component c) c.gameObject.components.Remove(c);
                if (o is GameObject g) g.transform.parent?.children.Remove(g.transform);
            }
            doomed.Clear();
            objects.RemoveAll(g => g.Gone);
            components.RemoveAll(c => c.Gone);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Application
    {
        public static void Quit() { Host.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { System.Console.Error.WriteLine(message); }

        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogWarningFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogErrorFormat(string format, params object[] args) { Log(string.Format(format, args)); }
    }

    public enum KeyCode { E, F }

    /// <summary>What the host set; a key press or a click lasts one frame.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static bool clicked;
        public static Vector3 mousePosition;

        public static float GetAxis(string axisName)
        {
            axes.TryGetValue(axisName, out float value);
            return value;
        }

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return button == 0 && clicked; }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        public static void PressKey(KeyCode key) { keys.Add(key); }

        public static void Click(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
            clicked = true;
        }

        internal static void EndFrame()
        {
            keys.Clear();
            clicked = false;
        }
    }

    /// <summary>Screen and world are one to one.</summary>
    public class Camera : Component
    {
        public static Camera main = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Every object not kept by DontDestroyOnLoad goes, then the host's builder makes the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            Host.doomed.AddRange(Host.objects.Where(g => g.transform.parent is null && !g.kept));
            Host.Sweep();
            Host.Scene = sceneName;
            Host.Scenes[sceneName]();
        }
    }
}
