// Stand-in for Unity's Behaviour, MonoBehaviour and ScriptableObject (not served here): the messages (Awake, OnEnable, Start,
// Update, OnDisable, OnDestroy) are found by name on public or private instance methods, inherited ones included,
// and sent by reflection as Unity sends them; a message that throws is logged and the engine goes on. Also the script
// attributes (SerializeField, Header) and JetBrains.Annotations.UsedImplicitly, which UnityEngine.CoreModule carries.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true, _onEnableCalled, _started;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject._live) EngineLoop.OnMain(() => GameObject.Sync(this));
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutine.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines()
        {
            List<Coroutine> all;
            lock (EngineLoop.Gate) all = _coroutines.ToList();
            foreach (var c in all) c.Stop();
        }
    }

    // Finds and sends messages by name (cached per type).
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new();

        internal static MethodInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return Cache[(type, name)] = m;
            }
        }

        internal static bool Has(Object o, string name) => Find(o.GetType(), name) != null;

        internal static void Send(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                // Here any of these messages that returns an IEnumerator is started as a
                // coroutine. In Unity only Start runs this way; Awake and Update cannot be
                // coroutines there.
                var result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    // Assets made of data (the game's Item, SelectableLevel, EnemyType ... derive from it).
    public class ScriptableObject : Object { }
}

namespace JetBrains.Annotations
{
    // UnityEngine.CoreModule carries JetBrains' code-annotation attributes; the project marks members with this one.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }
}
