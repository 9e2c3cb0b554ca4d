// Stand-in for Unity's asset and media components (not served here): Sprite, Texture, Texture2D, AudioClip, AudioSource,
// Animator (keeps its parameters: SetBool/GetBool, SetTrigger/ResetTrigger, SetInteger, SetFloat, StringToHash) and CanvasGroup.
// Nothing is drawn or played.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new();

        // A stable 32-bit hash of the name (Unity's is CRC32-based; only equality matters here).
        public static int StringToHash(string name)
        {
            var hash = 2166136261u;
            foreach (var ch in name) hash = (hash ^ ch) * 16777619u;
            return (int)hash;
        }

        private void Set(int id, object value) { lock (_parameters) _parameters[id] = value; }
        private T Get<T>(int id) { lock (_parameters) return _parameters.TryGetValue(id, out var v) && v is T t ? t : default; }

        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        // A trigger stays set until the animator consumes it (here: until ResetTrigger); GetBool reads it.
        public void SetTrigger(string name) => Set(StringToHash(name), true);
        public void SetTrigger(int id) => Set(id, true);
        public void ResetTrigger(string name) => Set(StringToHash(name), false);
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
