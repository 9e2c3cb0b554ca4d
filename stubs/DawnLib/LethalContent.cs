// Replacement for DawnLib (not served here), written from Diomedes' calls: LethalContent's registries of the game's moons, items,
// enemies and weathers with their infos (keys, tags, a moon's purchase info and current weather) and GetDawnInfo() on the game's
// objects. Filled from the game stand-in's content (LethalCompanyGame.Levels/Items/Enemies/RoutePrices/HiddenMoons) when the main
// menu first wakes, then frozen. Vanilla keys are "lethal_company:" + the game's name normalised (NamespacedKey.Normalize; a
// moon's number is dropped): "41 Experimentation" -> experimentation, "Gold bar" -> gold_bar, "Hoarding bug" -> hoarding_bug.
using System.Text.RegularExpressions;

namespace Dawn;

public abstract class DawnBaseInfo<T>(NamespacedKey<T> key) : INamespaced<T> where T : DawnBaseInfo<T>
{
    private readonly HashSet<NamespacedKey> _tags = new();

    public NamespacedKey<T> TypedKey { get; } = key;
    public NamespacedKey Key => TypedKey;

    public bool HasTag(NamespacedKey tag) => _tags.Contains(tag);
    public void Internal_AddTag(NamespacedKey tag) => _tags.Add(tag);
}

public sealed class DawnMoonInfo(NamespacedKey<DawnMoonInfo> key, SelectableLevel level, DawnPurchaseInfo purchaseInfo) : DawnBaseInfo<DawnMoonInfo>(key)
{
    public SelectableLevel Level { get; } = level;
    public DawnPurchaseInfo DawnPurchaseInfo { get; } = purchaseInfo;

    public DawnWeatherEffectInfo? GetCurrentWeather() =>
        Level.currentWeather == LevelWeatherType.None ? null : LethalContent.Weathers.TryGetValue(LethalContent.WeatherKey(Level.currentWeather), out var weather) ? weather : null;
}

public sealed class DawnItemInfo(NamespacedKey<DawnItemInfo> key, Item item) : DawnBaseInfo<DawnItemInfo>(key)
{
    public Item Item { get; } = item;
}

public sealed class DawnEnemyInfo(NamespacedKey<DawnEnemyInfo> key, EnemyType enemyType) : DawnBaseInfo<DawnEnemyInfo>(key)
{
    public EnemyType EnemyType { get; } = enemyType;
}

public sealed class DawnWeatherEffectInfo(NamespacedKey<DawnWeatherEffectInfo> key) : DawnBaseInfo<DawnWeatherEffectInfo>(key);

public static class LethalContent
{
    public static Registry<DawnMoonInfo> Moons { get; } = new();
    public static Registry<DawnItemInfo> Items { get; } = new();
    public static Registry<DawnEnemyInfo> Enemies { get; } = new();
    public static Registry<DawnWeatherEffectInfo> Weathers { get; } = new();

    private static readonly Dictionary<NamespacedKey, HashSet<NamespacedKey>> _tagsByContent = new();

    internal static NamespacedKey<DawnMoonInfo> MoonKey(SelectableLevel level) =>
        NamespacedKey<DawnMoonInfo>.From(NamespacedKey.VanillaNamespace, NamespacedKey.Normalize(Regex.Replace(level.PlanetName, @"^\d+\s*", "")));
    internal static NamespacedKey<DawnItemInfo> ItemKey(Item item) => NamespacedKey<DawnItemInfo>.From(NamespacedKey.VanillaNamespace, NamespacedKey.Normalize(item.itemName));
    internal static NamespacedKey<DawnEnemyInfo> EnemyKey(EnemyType enemy) => NamespacedKey<DawnEnemyInfo>.From(NamespacedKey.VanillaNamespace, NamespacedKey.Normalize(enemy.enemyName));
    internal static NamespacedKey<DawnWeatherEffectInfo> WeatherKey(LevelWeatherType weather) =>
        NamespacedKey<DawnWeatherEffectInfo>.From(NamespacedKey.VanillaNamespace, NamespacedKey.Normalize(weather.ToString()));

    // The game's content is registered once, tagged (vanilla tags, then the tag files read so far), and every registry frozen.
    internal static void Load()
    {
        lock (_tagsByContent)
        {
            if (Moons.IsFrozen) return;
            foreach (var weather in Enum.GetValues<LevelWeatherType>().Where(w => w != LevelWeatherType.None))
                Weathers.Register(new(WeatherKey(weather)));
            foreach (var item in LethalCompanyGame.Items) Items.Register(new(ItemKey(item), item));
            foreach (var enemy in LethalCompanyGame.Enemies) Enemies.Register(new(EnemyKey(enemy), enemy));
            foreach (var level in LethalCompanyGame.Levels)
            {
                var routable = LethalCompanyGame.RoutePrices.TryGetValue(level.levelID, out var price);
                var result = !routable ? TerminalPurchaseResult.Hidden().SetFailure(true) : LethalCompanyGame.HiddenMoons.Contains(level.levelID) ? TerminalPurchaseResult.Hidden() : null;
                var moon = new DawnMoonInfo(MoonKey(level), level, new(new SimpleProvider<int>(price), result == null ? TerminalPurchaseResult.AlwaysSuccess : new FixedPredicate(result)));
                if (level.sceneName == "CompanyBuilding") moon.Internal_AddTag(Tags.Company);
                if (price > 0) moon.Internal_AddTag(Tags.Paid);
                Moons.Register(moon);
            }
            ApplyTags();
        }
        Weathers.Freeze();
        Items.Freeze();
        Enemies.Freeze();
        Moons.Freeze();
    }

    internal static void AddTag(NamespacedKey tag, IEnumerable<NamespacedKey> contentKeys)
    {
        lock (_tagsByContent)
        {
            foreach (var key in contentKeys)
            {
                if (!_tagsByContent.TryGetValue(key, out var tags)) _tagsByContent[key] = tags = new();
                tags.Add(tag);
            }
            ApplyTags();
        }
    }

    private static void ApplyTags()
    {
        void Apply<T>(Registry<T> registry) where T : DawnBaseInfo<T>
        {
            foreach (var info in registry.Values)
                if (_tagsByContent.TryGetValue(info.Key, out var tags))
                    foreach (var tag in tags) info.Internal_AddTag(tag);
        }
        Apply(Moons);
        Apply(Items);
        Apply(Enemies);
        Apply(Weathers);
    }

    private sealed class FixedPredicate(TerminalPurchaseResult result) : ITerminalPurchasePredicate
    {
        public TerminalPurchaseResult CanPurchase() => result;
    }
}

public static class DawnInfoExtensions
{
    public static DawnMoonInfo? GetDawnInfo(this SelectableLevel level) => LethalContent.Moons.TryGetValue(LethalContent.MoonKey(level), out var info) ? info : null;
    public static DawnItemInfo? GetDawnInfo(this Item item) => LethalContent.Items.TryGetValue(LethalContent.ItemKey(item), out var info) ? info : null;
    public static DawnEnemyInfo? GetDawnInfo(this EnemyType enemy) => LethalContent.Enemies.TryGetValue(LethalContent.EnemyKey(enemy), out var info) ? info : null;
}
