// A plain stand-in for the Unity engine, not the engine: the objects, components and scene
// lookups that src/ calls, enough for the host in example/ to run the game's scripts.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        internal virtual bool Gone { get { return destroyed; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Gone, bNull = b is null || b.Gone;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null)) Host.doomed.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? ((Component)target).gameObject;
            g.Root.kept = true;
        }

        /// <summary>
        /// Clones the object with its children and components; fields of the clone that point inside
        /// the original point at their counterparts in the clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored, unlike Unity, which applies it to the clone.
            var map = new Dictionary<Object, Object>();
            GameObject clone = original.Clone(null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            foreach (Component c in map.Values.OfType<Component>())
                for (System.Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object counterpart)) f.SetValue(c, counterpart);
            return clone;
        }

        /// <summary>Live components of type T on active scene objects, in the order they were added.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            // In the order added here; Unity does not promise an order.
            return Host.components.OfType<T>().Where(c => !c.Gone && c.gameObject.Live).ToArray();
        }

        internal Object Copy() { return (Object)MemberwiseClone(); }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, prefab, kept;

        public GameObject(string name)
        {
            this.name = name;
            transform.gameObject = this;
            Host.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        /// <summary>
        /// Only sets the flag: OnEnable and OnDisable are not sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        internal override bool Gone
        {
            get { return destroyed || (!(transform.parent is null) && transform.parent.gameObject.Gone); }
        }

        internal GameObject Root { get { return transform.parent is null ? this : transform.parent.gameObject.Root; } }

        /// <summary>Active in the scene: not destroyed, and neither a prefab nor under an inactive parent.</summary>
        internal bool Live
        {
            get { return !Gone && active && (transform.parent is null ? !prefab : transform.parent.gameObject.Live); }
        }

        public T GetComponent<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake runs here, unlike Unity, which calls it at once; Start waits for the host's
            // next frame.
            var c = new T();
            Attach(c);
            return c;
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only, unlike Unity, where a name with slashes is a path
            // through parents.
            return Host.objects.FirstOrDefault(g => g.Live && g.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws.
            return Host.objects.Where(g => g.Live && g.tag == tag).ToArray();
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            Host.components.Add(c);
        }

        internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(name) { tag = tag, layer = layer, active = active };
            map[this] = g;
            map[transform] = g.transform;
            g.transform.parent = parent;
            g.transform.localPosition = transform.localPosition;
            foreach (Component c in components)
            {
                var copy = (Component)c.Copy();
                copy.started = false;
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(g.transform, map);
            return g;
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        internal override bool Gone { get { return destroyed || gameObject.Gone; } }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>Positions only: no rotation or scale. A child keeps its offset from its parent.</summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }
    }

    public class SerializeField : System.Attribute
    {
    }
}
