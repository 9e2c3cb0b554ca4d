// Replacement for DawnLib (not served here), written from Diomedes' calls: data containers, values by namespaced key kept as
// one JSON file ({ "ns:key": value, ... }); with AutoSave every Set writes the file, once per outermost edit context when inside
// one; a plug-in's persistent container lives under the game's save folder (see DawnLib.SaveFolder) so it outlives a restart.
using System.Reflection;
using BepInEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dawn;

public interface IDataContainer
{
    T GetOrCreateDefault<T>(NamespacedKey key) where T : new();
    void Set<T>(NamespacedKey key, T value);
    IDisposable CreateEditContext();
}

public class PersistentDataContainer : IDataContainer
{
    private readonly Dictionary<string, object?> _values = new();
    private readonly object _lock = new();
    private int _editDepth;
    private bool _dirty;

    public string FilePath { get; }
    public bool AutoSave { get; set; } = true;

    public PersistentDataContainer(string filePath)
    {
        FilePath = filePath;
        if (!File.Exists(filePath)) return;
        var json = JsonConvert.DeserializeObject<Dictionary<string, JToken?>>(File.ReadAllText(filePath));
        foreach (var (key, value) in json ?? new()) _values[key] = value;
    }

    public T GetOrSetDefault<T>(NamespacedKey key, T defaultValue)
    {
        lock (_lock)
        {
            if (_values.TryGetValue(key.ToString(), out var stored)) return Typed<T>(key, stored);
            Set(key, defaultValue);
            return defaultValue;
        }
    }

    public T GetOrCreateDefault<T>(NamespacedKey key) where T : new()
    {
        lock (_lock) return _values.TryGetValue(key.ToString(), out var stored) ? Typed<T>(key, stored) : GetOrSetDefault(key, new T());
    }

    // A value read from the file stays a JSON token until asked for with a type; then the typed object is kept.
    private T Typed<T>(NamespacedKey key, object? stored)
    {
        if (stored is T typed) return typed;
        var value = stored switch { null => default!, JToken token => token.ToObject<T>()!, _ => JToken.FromObject(stored).ToObject<T>()! };
        _values[key.ToString()] = value;
        return value;
    }

    public void Set<T>(NamespacedKey key, T value)
    {
        lock (_lock)
        {
            _values[key.ToString()] = value;
            Changed();
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            _values.Clear();
            Changed();
        }
    }

    private void Changed()
    {
        _dirty = true;
        if (AutoSave && _editDepth == 0) Save();
    }

    public void Save()
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath))!);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
            _dirty = false;
        }
    }

    public void DeleteFile()
    {
        lock (_lock) if (File.Exists(FilePath)) File.Delete(FilePath);
    }

    public IDisposable CreateEditContext()
    {
        lock (_lock) _editDepth++;
        return new EditContext(this);
    }

    private sealed class EditContext(PersistentDataContainer container) : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            lock (container._lock)
                if (--container._editDepth == 0 && container._dirty && container.AutoSave) container.Save();
        }
    }
}

public static class PersistentDataContainerExtensions
{
    private static readonly Dictionary<string, PersistentDataContainer> _containers = new();

    // One container per plug-in GUID: <save folder>/DawnLib/<GUID>.json.
    public static PersistentDataContainer GetPersistentDataContainer(this BaseUnityPlugin plugin)
    {
        var guid = plugin.GetType().GetCustomAttribute<BepInPlugin>()?.GUID ?? plugin.GetType().FullName!;
        lock (_containers)
        {
            if (!_containers.TryGetValue(guid, out var container))
                _containers[guid] = container = new PersistentDataContainer(Path.Combine(DawnLib.SaveFolder, "DawnLib", guid + ".json"));
            return container;
        }
    }
}
