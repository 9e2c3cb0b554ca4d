// Replacement for DawnLib (not served here), written from Diomedes' calls: the vanilla content keys and tags it names
// (keys as LethalContent derives them from the game's names; only the members Diomedes uses).
namespace Dawn;

public static class MoonKeys
{
    public static readonly NamespacedKey<DawnMoonInfo> Gordion = Vanilla<DawnMoonInfo>("gordion"), Rend = Vanilla<DawnMoonInfo>("rend"),
        Dine = Vanilla<DawnMoonInfo>("dine"), Titan = Vanilla<DawnMoonInfo>("titan"), Artifice = Vanilla<DawnMoonInfo>("artifice"),
        Embrion = Vanilla<DawnMoonInfo>("embrion");

    internal static NamespacedKey<T> Vanilla<T>(string key) => NamespacedKey<T>.From(NamespacedKey.VanillaNamespace, key);
}

public static class ItemKeys
{
    public static readonly NamespacedKey<DawnItemInfo> Apparatus = MoonKeys.Vanilla<DawnItemInfo>("apparatus"),
        Goldbar = MoonKeys.Vanilla<DawnItemInfo>("gold_bar"), Cashregister = MoonKeys.Vanilla<DawnItemInfo>("cash_register"),
        RubberDucky = MoonKeys.Vanilla<DawnItemInfo>("rubber_ducky"), Hive = MoonKeys.Vanilla<DawnItemInfo>("hive"),
        Jetpack = MoonKeys.Vanilla<DawnItemInfo>("jetpack");
}

public static class EnemyKeys
{
    public static readonly NamespacedKey<DawnEnemyInfo> Maneater = MoonKeys.Vanilla<DawnEnemyInfo>("maneater"),
        Flowerman = MoonKeys.Vanilla<DawnEnemyInfo>("flowerman"), Hoardingbug = MoonKeys.Vanilla<DawnEnemyInfo>("hoarding_bug"),
        Butler = MoonKeys.Vanilla<DawnEnemyInfo>("butler"), Nutcracker = MoonKeys.Vanilla<DawnEnemyInfo>("nutcracker"),
        BunkerSpider = MoonKeys.Vanilla<DawnEnemyInfo>("bunker_spider"), Masked = MoonKeys.Vanilla<DawnEnemyInfo>("masked"),
        Crawler = MoonKeys.Vanilla<DawnEnemyInfo>("crawler"), Centipede = MoonKeys.Vanilla<DawnEnemyInfo>("centipede"),
        MouthDog = MoonKeys.Vanilla<DawnEnemyInfo>("mouthdog"), ForestGiant = MoonKeys.Vanilla<DawnEnemyInfo>("forestgiant"),
        Baboonhawk = MoonKeys.Vanilla<DawnEnemyInfo>("baboon_hawk");
}

public static class WeatherKeys
{
    public static readonly NamespacedKey<DawnWeatherEffectInfo> Eclipsed = MoonKeys.Vanilla<DawnWeatherEffectInfo>("eclipsed");
}

// Tags DawnLib gives vanilla content: the company moon, and moons whose route costs credits.
public static class Tags
{
    public static readonly NamespacedKey Company = NamespacedKey.From(NamespacedKey.VanillaNamespace, "company"),
        Paid = NamespacedKey.From(NamespacedKey.VanillaNamespace, "paid");
}

public static class DawnLibTags
{
    public static readonly NamespacedKey LunarConfig = NamespacedKey.From("dawn_lib", "lunar_config");
}
