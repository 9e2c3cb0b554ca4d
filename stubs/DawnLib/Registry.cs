// Replacement for DawnLib (not served here), written from Diomedes' calls: registries of namespaced things that freeze once
// (OnFreeze raised once; WaitForFreezeAsync completes then, or at once when already frozen; Register refused once frozen).
namespace Dawn;

public class Registry<T> where T : INamespaced<T>
{
    private readonly Dictionary<NamespacedKey, T> _values = new();
    private readonly TaskCompletionSource _frozen = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly object _lock = new();

    public event Action OnFreeze = delegate { };

    public bool IsFrozen { get; private set; }
    public int Count { get { lock (_lock) return _values.Count; } }
    public IReadOnlyCollection<T> Values { get { lock (_lock) return _values.Values.ToList(); } }

    public T this[NamespacedKey<T> key] => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"{key} is not registered");

    public bool TryGetValue(NamespacedKey<T> key, out T value)
    {
        lock (_lock) return _values.TryGetValue(key, out value!);
    }

    public void Register(T value)
    {
        lock (_lock)
        {
            if (IsFrozen) throw new InvalidOperationException($"Registry of {typeof(T).Name} is frozen; {value.Key} can't be registered");
            if (!_values.TryAdd(value.Key, value)) throw new ArgumentException($"{value.Key} is already registered");
        }
    }

    internal void Freeze()
    {
        lock (_lock)
        {
            if (IsFrozen) return;
            IsFrozen = true;
        }
        OnFreeze();
        _frozen.TrySetResult();
    }

    internal Task Frozen => _frozen.Task;
}

public static class RegistryExtensions
{
    public static Task WaitForFreezeAsync<T>(this Registry<T> registry) where T : INamespaced<T> => registry.Frozen;
}
