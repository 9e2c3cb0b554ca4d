// Stand-in for Unity's AssetBundle (not served here): a bundle file is a plain JSON view file,
//   { "<asset name>": <prefab>, ... }   with   <prefab> = { "name", "active", "components": [{ "type", "fields": { name: value } }], "children": [<prefab>...] }
// A component "type" is a full or short type name searched in all loaded assemblies.
// A field (or settable property) whose type is GameObject, Transform or a Component (or an array/List of them) takes a path inside
// the prefab ("Child/GrandChild", "" = root); a UnityEvent takes persistent calls [{ "target": path, "type"?: component type,
// "method": name, "argument"?: value }]; other fields take literals (string, number, bool, enum name, colour "#RRGGBB[AA]" or [r,g,b,a]).
// Loaded prefabs are templates: not live, no messages, not found by FindObjectsOfType; Instantiate makes live copies.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _assets = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each call parses the file again and returns a new bundle, even for a path already
        /// loaded. Unity instead refuses a second load of a bundle that is still loaded and returns
        /// null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            // A file that is not valid JSON makes JsonDocument.Parse throw out of LoadFromFile.
            // Unity logs an error and returns null for a file it cannot read as a bundle.
            using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            foreach (var asset in doc.RootElement.EnumerateObject())
                bundle._assets[asset.Name] = new PrefabReader().Read(asset.Value);
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        /// <summary>
        /// The non-generic overload is private here, while Unity exposes LoadAsset(string, Type)
        /// publicly.
        /// </summary>
        private Object LoadAsset(string name, Type type)
        {
            if (!(_assets.TryGetValue(name, out var asset) ||
                  (asset = _assets.FirstOrDefault(a => Path.GetFileNameWithoutExtension(a.Key).Equals(Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase)).Value) != null))
                return null;
            if (type.IsInstanceOfType(asset)) return asset;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        // Builds one prefab: objects and components first, then the fields (so paths can point anywhere inside the prefab).
        private sealed class PrefabReader
        {
            private readonly List<(Component component, JsonElement fields)> _pending = new();
            private GameObject _root;

            public GameObject Read(JsonElement prefab)
            {
                _root = Build(prefab, null);
                foreach (var (component, fields) in _pending)
                    foreach (var field in fields.EnumerateObject())
                    {
                        try { SetMember(component, field.Name, field.Value); }
                        catch (Exception e) { Debug.LogError($"View {_root.name}: field {component.GetType().Name}.{field.Name}: {e.Message}"); }
                    }
                return _root;
            }

            private GameObject Build(JsonElement e, Transform parent)
            {
                var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", false);
                if (e.TryGetProperty("active", out var a)) go._activeSelf = a.GetBoolean();
                if (parent != null) { go.transform._parent = parent; parent._children.Add(go.transform); }
                if (e.TryGetProperty("components", out var comps))
                    foreach (var c in comps.EnumerateArray())
                    {
                        var typeName = c.GetProperty("type").GetString();
                        var type = FindType(typeName) ?? throw new InvalidDataException($"View component type '{typeName}' not found");
                        var component = (Component)Activator.CreateInstance(type, true);
                        component.gameObject = go;
                        go._components.Add(component);
                        if (c.TryGetProperty("fields", out var fields)) _pending.Add((component, fields));
                    }
                if (e.TryGetProperty("children", out var children))
                    foreach (var child in children.EnumerateArray()) Build(child, go.transform);
                return go;
            }

            private static readonly Dictionary<string, Type> Types = new();
            internal static Type FindType(string name)
            {
                lock (Types)
                {
                    if (Types.TryGetValue(name, out var found)) return found;
                    var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                        .Where(t => typeof(Component).IsAssignableFrom(t)).ToList();
                    found = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
                    if (found != null) Types[name] = found;
                    return found;
                }
            }

            private void SetMember(object target, string name, JsonElement value)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (var t = target.GetType(); t != null; t = t.BaseType)
                {
                    if (t.GetField(name, flags | BindingFlags.DeclaredOnly) is { } f)
                    {
                        if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) AddCalls((UnityEventBase)(f.GetValue(target) ?? SetNew(f, target)), value);
                        else f.SetValue(target, Convert(value, f.FieldType));
                        return;
                    }
                    if (t.GetProperty(name, flags | BindingFlags.DeclaredOnly) is { } p)
                    {
                        if (typeof(UnityEventBase).IsAssignableFrom(p.PropertyType)) AddCalls((UnityEventBase)p.GetValue(target), value);
                        else p.SetValue(target, Convert(value, p.PropertyType));
                        return;
                    }
                }
                throw new MissingMemberException(target.GetType().Name, name);
            }

            private static object SetNew(FieldInfo f, object target)
            {
                var e = Activator.CreateInstance(f.FieldType, true);
                f.SetValue(target, e);
                return e;
            }

            private void AddCalls(UnityEventBase ev, JsonElement calls)
            {
                foreach (var call in calls.EnumerateArray())
                {
                    var go = Resolve(call.TryGetProperty("target", out var t) ? t.GetString() : "");
                    var method = call.GetProperty("method").GetString();
                    object target = call.TryGetProperty("type", out var type)
                        ? go.GetComponent(FindType(type.GetString()) ?? throw new InvalidDataException($"type {type.GetString()} not found"))
                        : typeof(GameObject).GetMethod(method) != null ? go : go._components.FirstOrDefault(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == method));
                    if (target == null) throw new InvalidDataException($"no target for {method} at {t}");
                    var hasArg = call.TryGetProperty("argument", out var arg);
                    var param = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == (hasArg ? 1 : 0))?.GetParameters().FirstOrDefault();
                    ev.AddPersistentCall(target, method, hasArg && param != null ? Convert(arg, param.ParameterType) : null, hasArg);
                }
            }

            private GameObject Resolve(string path)
            {
                if (string.IsNullOrEmpty(path)) return _root;
                return _root.transform.Find(path)?.gameObject ?? throw new InvalidDataException($"path '{path}' not found in {_root.name}");
            }

            private object Convert(JsonElement v, Type type)
            {
                if (v.ValueKind == JsonValueKind.Null) return null;
                if (type == typeof(GameObject)) return Resolve(v.GetString());
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var go = Resolve(v.GetString());
                    return go.GetComponent(type) ?? throw new InvalidDataException($"'{v.GetString()}' has no {type.Name}");
                }
                if (type.IsArray)
                {
                    var items = v.EnumerateArray().Select(x => Convert(x, type.GetElementType()!)).ToList();
                    var array = Array.CreateInstance(type.GetElementType()!, items.Count);
                    for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type)!;
                    foreach (var x in v.EnumerateArray()) list.Add(Convert(x, type.GetGenericArguments()[0]));
                    return list;
                }
                if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                if (type == typeof(bool)) return v.GetBoolean();
                if (type.IsEnum) return Enum.Parse(type, v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), true);
                if (type == typeof(Color))
                {
                    if (v.ValueKind == JsonValueKind.String)
                        return ColorUtility.TryParseHtmlString(v.GetString(), out var c) ? c : throw new InvalidDataException($"bad colour {v}");
                    var f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                    return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
                }
                return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), type, CultureInfo.InvariantCulture);
            }
        }
    }
}
