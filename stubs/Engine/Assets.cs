// Stand-in for Unity's asset and media components (not served here): Sprite and Animator (keeps its bool parameters:
// SetBool/GetBool, SetTrigger, StringToHash). Nothing is drawn or played.
namespace UnityEngine
{
    public class Sprite : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _parameters = new();

        // A stable 32-bit hash of the name (Unity's is CRC32-based; only equality matters here).
        public static int StringToHash(string name)
        {
            var hash = 2166136261u;
            foreach (var ch in name) hash = (hash ^ ch) * 16777619u;
            return (int)hash;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { lock (_parameters) _parameters[id] = value; }
        public bool GetBool(string name) { lock (_parameters) return _parameters.GetValueOrDefault(StringToHash(name)); }
        // A trigger stays set until the animator consumes it (never, here); GetBool reads it.
        public void SetTrigger(string name) => SetBool(name, true);
    }
}
