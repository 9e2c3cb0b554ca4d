// Stand-in for Lethal Company's data assets and enums (Assembly-CSharp, not served here): SelectableLevel, Item, EnemyType,
// the terminal's nodes and keywords, QuotaSettings, EndOfGameStats, CauseOfDeath, LevelWeatherType. Stand-in only: the static
// vanilla content (LethalCompanyGame.Levels/Items/Enemies/RoutePrices) that the ship scene and a content library read: the moons
// with their level IDs, risk levels and route prices, the items with their values and scrap flag, the enemies. Only as many as
// the project's keys and generators use; the scrap and weather pools every moon draws from are simplified to one shared list.
using UnityEngine;

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public enum CauseOfDeath { Unknown, Bludgeoning, Gravity, Blast, Strangulation, Suffocation, Mauling, Gunshots, Crushing, Drowning, Abandoned, Electrocution, Kicking, Burning, Stabbing, Fan, Inertia, Snipped }

[Serializable] public class RandomWeatherWithVariables { public LevelWeatherType weatherType; }
[Serializable] public class SpawnableItemWithRarity { public Item spawnableItem; public int rarity; }

public class SelectableLevel : ScriptableObject
{
    public string PlanetName, sceneName, riskLevel;
    public int levelID;
    public bool spawnEnemiesAndScrap = true;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
    public RandomWeatherWithVariables[] randomWeathers = [];
    public int minScrap, maxScrap;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
}

public class Item : ScriptableObject
{
    public string itemName;
    public int itemId, minValue, maxValue;
    public bool isScrap;
    public float weight = 1f;
    public Sprite itemIcon;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public bool isOutsideEnemy, canDie = true;
}

public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public int itemCost;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public TerminalNode specialKeywordResult;
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords = [];
}

[Serializable]
public class QuotaSettings
{
    public int startingQuota = 130, startingCredits = 60, deadlineDaysAmount = 3;
    public float baseIncrease = 100f, increaseSteepness = 16f, randomizerMultiplier = 1f;
}

[Serializable]
public class EndOfGameStats
{
    public int daysSpent, scrapValueCollected, deaths;
}

public static partial class LethalCompanyGame
{
    private static Item NewItem(string name, bool scrap, int min, int max) =>
        new() { name = name, itemName = name, isScrap = scrap, minValue = min, maxValue = max, itemIcon = new Sprite { name = name } };

    // Items with their vanilla values in credits (a scrap's value is drawn between minValue and maxValue); itemId is the index.
    public static readonly Item[] Items = Numbered(
    [
        NewItem("Gold bar", true, 102, 210), NewItem("Cash register", true, 80, 160), NewItem("Rubber Ducky", true, 5, 76),
        NewItem("Hive", true, 40, 150), NewItem("Large axle", true, 36, 56), NewItem("V-type engine", true, 20, 56),
        NewItem("Brass bell", true, 48, 80), NewItem("Magnifying glass", true, 44, 60), NewItem("Cookie mold pan", true, 12, 40),
        NewItem("Apparatus", true, 80, 80), NewItem("Shotgun", true, 30, 90), NewItem("Kitchen knife", true, 35, 35),
        NewItem("Body", true, 5, 5), NewItem("Jetpack", false, 0, 0), NewItem("Shovel", false, 0, 0), NewItem("Flashlight", false, 0, 0),
    ]);

    private static Item[] Numbered(Item[] items)
    {
        for (var i = 0; i < items.Length; i++) items[i].itemId = i;
        return items;
    }

    public static Item ItemNamed(string itemName) => Items.First(i => i.itemName == itemName);

    public static readonly EnemyType[] Enemies = new (string name, bool outside)[]
    {
        ("Maneater", false), ("Flowerman", false), ("Hoarding bug", false), ("Butler", false), ("Nutcracker", false), ("Bunker Spider", false),
        ("Masked", false), ("Crawler", false), ("Centipede", false), ("MouthDog", true), ("ForestGiant", true), ("Baboon hawk", true),
    }.Select(e => new EnemyType { name = e.name, enemyName = e.name, isOutsideEnemy = e.outside }).ToArray();

    // The moons, indexed by levelID, with their vanilla risk levels.
    public static readonly SelectableLevel[] Levels = new (string planet, string scene, string risk)[]
    {
        ("41 Experimentation", "Level1Experimentation", "B"), ("220 Assurance", "Level2Assurance", "D"), ("56 Vow", "Level3Vow", "C"),
        ("71 Gordion", "CompanyBuilding", "Safe"), ("61 March", "Level4March", "B"), ("20 Adamance", "Level10Adamance", "B"),
        ("85 Rend", "Level5Rend", "A"), ("7 Dine", "Level6Dine", "S"), ("21 Offense", "Level7Offense", "B"), ("8 Titan", "Level8Titan", "S+"),
        ("68 Artifice", "Level9Artifice", "S+"), ("44 Liquidation", "Level11Liquidation", "S"), ("5 Embrion", "Level12Embrion", "S+"),
    }.Select((m, id) => NewLevel(id, m.planet, m.scene, m.risk)).ToArray();

    private static SelectableLevel NewLevel(int id, string planet, string scene, string risk)
    {
        var company = scene == "CompanyBuilding";
        return new SelectableLevel
        {
            name = scene, levelID = id, PlanetName = planet, sceneName = scene, riskLevel = risk, spawnEnemiesAndScrap = !company,
            minScrap = company ? 0 : 8, maxScrap = company ? 0 : 12,
            randomWeathers = company ? [] : new[] { LevelWeatherType.Rainy, LevelWeatherType.Stormy, LevelWeatherType.Foggy, LevelWeatherType.Flooded, LevelWeatherType.Eclipsed }
                .Select(w => new RandomWeatherWithVariables { weatherType = w }).ToArray(),
            spawnableScrap = company ? new() : Items.Take(9).Select(i => new SpawnableItemWithRarity { spawnableItem = i, rarity = 10 }).ToList(),
        };
    }

    // The route price of each moon the terminal can route to (levelID -> credits); Liquidation has no route.
    public static readonly IReadOnlyDictionary<int, int> RoutePrices = new Dictionary<int, int>
    {
        [0] = 0, [1] = 0, [2] = 0, [3] = 0, [4] = 0, [5] = 0, [6] = 550, [7] = 600, [8] = 0, [9] = 700, [10] = 1500, [12] = 150,
    };

    // Moons that the vanilla moons page does not list (they are routed to by name).
    public static readonly IReadOnlyCollection<int> HiddenMoons = [10, 11, 12];
}
