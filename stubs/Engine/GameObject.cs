// Stand-in for Unity's GameObject, Component and Transform (not served here): objects holding components in a transform tree,
// SetActive/activeSelf/activeInHierarchy with the Awake/OnEnable/OnDisable/OnDestroy messages sent as Unity sends them,
// component searches, and the registry of live objects that the Find functions and the frame loop walk.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Objects hold their components in a transform tree, and a live object is registered so that
    /// the frame loop and the Find functions see it. SetActive, AddComponent, SetParent and
    /// component removal all go through Activate and Sync, or through DisableAndDestroy, so the
    /// Awake, OnEnable and OnDisable messages follow each change. Those steps run on the main
    /// thread, and Destroy marks the whole subtree destroyed.
    /// </summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> Live = new();
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true, _dontDestroyOnLoad, _live;

        public Transform transform { get; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy { get { lock (EngineLoop.Gate) return ActiveInHierarchyNoLock(); } }
        internal bool ActiveInHierarchyNoLock() => _activeSelf && !_destroyed && (transform._parent == null || transform._parent.gameObject.ActiveInHierarchyNoLock());

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            _components.Add(transform);
            if (live) Register();
        }

        internal void Register()
        {
            lock (EngineLoop.Gate) { if (_live || _destroyed) return; _live = true; Live.Add(this); }
        }

        internal static List<GameObject> LiveObjects() { lock (EngineLoop.Gate) return Live.Where(g => !g._destroyed).ToList(); }
        internal Component[] ComponentSnapshot() { lock (EngineLoop.Gate) return _components.ToArray(); }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            // Called off the main thread, this stub queues the change for the start of the next
            // frame, unlike Unity, which throws when SetActive or AddComponent is called from
            // another thread.
            if (_live) EngineLoop.OnMain(() => Activate(this));
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            lock (EngineLoop.Gate) _components.Add(c);
            if (_live) EngineLoop.OnMain(() => Activate(this, c));
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            // Removing the Transform here destroys the whole object and its subtree, unlike Unity,
            // which refuses to destroy a Transform and logs an error instead.
            if (c is Transform) { DestroyTree(this, true); return; }
            EngineLoop.OnMain(() =>
            {
                DisableAndDestroy(c);
                lock (EngineLoop.Gate) _components.Remove(c);
            });
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { lock (EngineLoop.Gate) return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed); }
        public T[] GetComponents<T>() { lock (EngineLoop.Gate) return _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent(typeof(T)) is { } c) return (T)(object)c;
            return default;
        }

        private List<object> InChildren(Type type, bool includeInactive)
        {
            var result = new List<object>();
            lock (EngineLoop.Gate) Collect(this, type, includeInactive, result);
            return result;
        }

        private static void Collect(GameObject go, Type type, bool includeInactive, List<object> result)
        {
            if (!includeInactive && !go.ActiveInHierarchyNoLock()) return;
            result.AddRange(go._components.Where(c => type.IsInstanceOfType(c) && !c._destroyed));
            foreach (var child in go.transform._children) Collect(child.gameObject, type, includeInactive, result);
        }

        internal static List<GameObject> Tree(GameObject root)
        {
            var list = new List<GameObject>();
            lock (EngineLoop.Gate) AddTree(root, list);
            return list;
        }

        private static void AddTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform._children) AddTree(c.gameObject, list);
        }

        // ---- messages ----
        // Brings every component of the tree in line with its state: Awake once when first active, OnEnable/OnDisable on changes.
        internal static void Activate(GameObject root, Component only = null)
        {
            foreach (var go in Tree(root))
            {
                if (!go._live) continue;
                foreach (var c in go.ComponentSnapshot())
                {
                    if (only != null && c != only) continue;
                    Sync(c);
                }
            }
        }

        internal static void Sync(Component c)
        {
            if (c._destroyed || c is Transform) return;
            var go = c.gameObject;
            var active = go.activeInHierarchy;
            if (active && !c._awoken)
            {
                c._awoken = true;
                Messages.Send(c, "Awake");
            }
            if (c is not Behaviour b) return;
            var want = !b._destroyed && b._enabled && go.activeInHierarchy && b._awoken;
            if (want && !b._onEnableCalled)
            {
                b._onEnableCalled = true;
                Messages.Send(b, "OnEnable");
                if (!b._started) EngineLoop.AddPendingStart(b);
            }
            else if (!want && b._onEnableCalled)
            {
                b._onEnableCalled = false;
                Messages.Send(b, "OnDisable");
            }
            if (!go.activeInHierarchy && b is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        private static void DisableAndDestroy(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b && b._onEnableCalled)
            {
                b._onEnableCalled = false;
                Messages.Send(b, "OnDisable");
            }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c._awoken && c is not Transform) Messages.Send(c, "OnDestroy");
            c._destroyed = true;
        }

        internal static void DestroyTree(GameObject root, bool detach)
        {
            if (root._destroyed) return;
            var tree = Tree(root);
            foreach (var go in tree)
                foreach (var c in go.ComponentSnapshot())
                    if (c is not Transform) DisableAndDestroy(c);
            lock (EngineLoop.Gate)
            {
                if (detach && root.transform._parent != null) root.transform._parent._children.Remove(root.transform);
                foreach (var go in tree)
                {
                    go._destroyed = true;
                    go.transform._destroyed = true;
                    Live.Remove(go);
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool _awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public new string name { get => gameObject?.name ?? base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";
    }

    // The tree only: nothing reads positions here, so the parent and children are all a Transform keeps.
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new();

        public Transform parent => _parent;
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { lock (EngineLoop.Gate) return _children.Count; } }
        public IEnumerator GetEnumerator() { lock (EngineLoop.Gate) return _children.ToList().GetEnumerator(); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            lock (EngineLoop.Gate)
            {
                _parent?._children.Remove(this);
                _parent = p;
                p?._children.Add(this);
            }
            if (gameObject._live) EngineLoop.OnMain(() => GameObject.Activate(gameObject));
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                lock (EngineLoop.Gate) t = t._children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
