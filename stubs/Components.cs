// Stand-in for the Unity engine (not Unity's code): audio, animation, physics and drawing are not run here;
// these components keep what the scripts set on them, and a clip plays for its length of game time.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        bool playing, paused;
        double endsAt, left;

        public bool isPlaying => playing && !paused && (loop || Time.now < endsAt);

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            paused = false;
            endsAt = Time.now + clip.length;
        }

        public void Stop() => playing = paused = false;

        public void Pause()
        {
            if (!isPlaying) return;
            paused = true;
            left = endsAt - Time.now;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            endsAt = Time.now + left;
        }

        // What the stand-in keeps of one-shots: the last clip, which mixes in without touching clip or isPlaying
        public AudioClip lastOneShot { get; private set; }

        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    public class Animator : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, bool> parameters = new System.Collections.Generic.Dictionary<string, bool>();

        public void SetTrigger(string name) => parameters[name] = true;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool value) && value;
        public void Rebind() => parameters.Clear();
        public void Update(float deltaTime) { }
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public Vector2 linearVelocity;
        public float angularVelocity;
    }

    public class Collider2D : Behaviour { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    // A blank picture: there is no art here
    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text) { this.text = text; }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
