// Replacement for DawnLib (not served here), written from Diomedes' calls: namespaced keys ("namespace:key"), their parsing,
// typed keys that equal untyped ones by value, and the INamespaced contract of registered things.
using System.Text.RegularExpressions;

namespace Dawn;

public class NamespacedKey : IEquatable<NamespacedKey>
{
    public const string VanillaNamespace = "lethal_company";

    public string Namespace { get; }
    public string Key { get; }

    protected NamespacedKey(string @namespace, string key)
    {
        Namespace = @namespace;
        Key = key;
    }

    public static NamespacedKey From(string @namespace, string key) => new(@namespace, key);

    // "ns:key" or a bare "key" (vanilla namespace); each part is normalised (see Normalize).
    public static NamespacedKey ForceParse(string input)
    {
        var at = input.IndexOf(':');
        return at < 0 ? new(VanillaNamespace, Normalize(input)) : new(Normalize(input[..at]), Normalize(input[(at + 1)..]));
    }

    // Lower case; every run of characters other than a-z, 0-9 and '_' becomes one '_'; no '_' at either end.
    public static string Normalize(string name) => Regex.Replace(name.Trim().ToLowerInvariant(), "[^a-z0-9_]+", "_").Trim('_');

    public NamespacedKey<T> AsTyped<T>() => NamespacedKey<T>.From(Namespace, Key);

    public bool Equals(NamespacedKey? other) => other is not null && Namespace == other.Namespace && Key == other.Key;
    public override bool Equals(object? obj) => Equals(obj as NamespacedKey);
    public override int GetHashCode() => HashCode.Combine(Namespace, Key);
    public override string ToString() => $"{Namespace}:{Key}";

    public static bool operator ==(NamespacedKey? a, NamespacedKey? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(NamespacedKey? a, NamespacedKey? b) => !(a == b);
}

public sealed class NamespacedKey<T> : NamespacedKey
{
    private NamespacedKey(string @namespace, string key) : base(@namespace, key) { }

    public static new NamespacedKey<T> From(string @namespace, string key) => new(@namespace, key);
}

public interface INamespaced
{
    NamespacedKey Key { get; }
}

public interface INamespaced<T> : INamespaced where T : INamespaced<T>
{
    NamespacedKey<T> TypedKey { get; }
}
