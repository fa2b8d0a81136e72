// A plain stand-in for the Unity engine, not the engine: sprites, particles, sound and the UI parts
// that src/ uses. Sprites and clips are blank placeholders: nothing is drawn or heard.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool flipX;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }

        public void Play() { playing = true; }

        public void Stop() { playing = false; }
    }

    /// <summary>A blank clip with a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        public float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>Stops by itself once a clip that does not loop has played its length.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        bool playing;
        float time;

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            playing = clip != null;
            time = 0;
        }

        public void Stop() { playing = false; }

        internal void Advance(float dt)
        {
            time += dt;
            if (playing && !loop && time >= clip.length) playing = false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
        public Color color;
    }

    public class Slider : Component
    {
        public float value = 1;
    }
}
