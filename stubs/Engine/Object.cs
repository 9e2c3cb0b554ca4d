// Stand-in for Unity's UnityEngine.Object (not served here): Unity's null semantics for destroyed objects, Instantiate
// (cloning a whole object tree and re-pointing references inside it), Destroy/DestroyImmediate, DontDestroyOnLoad and the
// FindObject(s)OfType searches over live active objects.
using System.Collections;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = Interlocked.Increment(ref _nextId);
        private string _name = "";
        internal volatile bool _destroyed;

        public string name { get => _name; set => _name = value ?? ""; }
        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _id;

        internal static bool Alive(Object o) => o is not null && !o._destroyed;
        public static bool operator ==(Object a, Object b) => a is null || b is null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject cloneRoot;
            lock (EngineLoop.Gate)
            {
                cloneRoot = CloneTree(sourceRoot, map);
                foreach (var pair in map)
                    if (pair.Key is Component src) CopyFields(src, pair.Value, map);
                cloneRoot.name = sourceRoot.name + "(Clone)";
                if (parent != null) cloneRoot.transform.SetParent(parent, false);
                foreach (var pair in map) if (pair.Value is GameObject g) g.Register();
            }
            EngineLoop.OnMain(() => GameObject.Activate(cloneRoot));
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { _activeSelf = source._activeSelf };
            map[source] = go;
            var st = source.transform;
            var ct = go.transform;
            map[st] = ct;
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st._children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform._parent = ct;
                ct._children.Add(cc.transform);
            }
            return go;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && CanSerialize(f.FieldType, false);

        // Unity's rules, roughly: primitives, enums, strings, engine objects, engine structs, [Serializable] types, and one level
        // of arrays/List<T> of those; not delegates, dictionaries or other System collections.
        private static bool CanSerialize(Type t, bool inner)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return !inner && t.GetArrayRank() == 1 && CanSerialize(t.GetElementType()!, true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inner && CanSerialize(t.GetGenericArguments()[0], true);
            if (t.Namespace?.StartsWith("System") == true) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new();
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
                return FieldCache[type] = list.ToArray();
            }
        }

        private static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case UnityEventBase e: return e.CloneForInstantiate(x => x is Object o && map.TryGetValue(o, out var m) ? m : x);
                case Array a:
                {
                    var copy = Array.CreateInstance(a.GetType().GetElementType()!, a.Length);
                    for (var i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    return copy;
                }
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType())!;
                    foreach (var item in l) copy.Add(CopyValue(item, map));
                    return copy;
                }
                // An instance of a [Serializable] class is handed back as is, so the clone and the
                // original share one object; Unity's Instantiate gives the clone its own copy of
                // such a field's value.
                default: return value;
            }
        }

        // ---- Destroy ----
        public static void Destroy(Object obj)
        {
            if (Alive(obj)) EngineLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Alive(obj)) return;
            switch (obj)
            {
                case GameObject go: GameObject.DestroyTree(go, true); break;
                case Transform tr: GameObject.DestroyTree(tr.gameObject, true); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj._destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the target's tree is marked even when the target is a child; Unity
            // applies DontDestroyOnLoad only to root objects and only warns for a child.
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.ComponentSnapshot())
                    if (type.IsInstanceOfType(c) && Alive(c)) yield return c;
            }
        }
    }
}
