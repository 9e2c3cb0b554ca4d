// Replacement for DawnLib (not served here), written from Diomedes' calls: the DawnLib BepInEx plug-in. Its Awake hooks the game
// stand-in: the main menu's first MenuManager.Awake fills and freezes LethalContent and points the terminal's seams (moon hidden,
// route refused, route cost) at each moon's DawnPurchaseInfo; each ship StartOfRound.Awake creates the DawnNetworker.
// Tag files (ApplyAllTagsInFolder reads every *.json directly in the folder), one tag per file:
//   { "tag": "diomedes:earlygame", "values": ["lethal_company:experimentation", "assurance", ...] }
// "tag" and each of "values" are keys "namespace:key" (a bare key is in "lethal_company"); the tag is added to the content
// (moon, item, enemy or weather) registered under each value's key, now or when the content is registered.
using BepInEx;
using BepInEx.Logging;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dawn;

[BepInPlugin("com.github.teamxiaolan.dawnlib", "DawnLib", "0.1.0")]
public class DawnLib : BaseUnityPlugin
{
    internal static ManualLogSource Log { get; private set; } = null!;

    // The game's save folder, where Easy Save keeps the saves: DawnLib's data containers live in its DawnLib/ subfolder.
    public static string SaveFolder => Application.persistentDataPath;

    private void Awake()
    {
        Log = Logger;
        On.MenuManager.Awake += (orig, self) =>
        {
            if (!LethalContent.Moons.IsFrozen) LoadContent();
            orig(self);
        };
        On.StartOfRound.Awake += (orig, self) =>
        {
            orig(self);
            new GameObject(nameof(DawnNetworker)).AddComponent<DawnNetworker>();
        };
    }

    private static void LoadContent()
    {
        LethalContent.Load();
        Terminal.IsMoonHidden = level => level.GetDawnInfo()!.DawnPurchaseInfo.PurchasePredicate.CanPurchase().IsHidden;
        Terminal.MoonRouteRefusal = level => level.GetDawnInfo()!.DawnPurchaseInfo.PurchasePredicate.CanPurchase() switch
        {
            { IsFailure: false } => null,
            { IsHidden: true } => "[There was no action supplied with the word.]",
            _ => $"The autopilot can't route to {MoonRegistrationHandler.MoonName(level)} right now.",
        };
        Terminal.MoonRouteCost = level => level.GetDawnInfo()!.DawnPurchaseInfo.Cost.Provide();
        Log.LogInfo($"LethalContent frozen: {LethalContent.Moons.Count} moons, {LethalContent.Items.Count} items, {LethalContent.Enemies.Count} enemies, {LethalContent.Weathers.Count} weathers");
    }

    public static void ApplyAllTagsInFolder(string folder)
    {
        if (!Directory.Exists(folder))
        {
            Log?.LogWarning($"No tag folder at {folder}");
            return;
        }
        foreach (var file in Directory.GetFiles(folder, "*.json").Order())
        {
            var json = JObject.Parse(File.ReadAllText(file));
            var tag = NamespacedKey.ForceParse((string)json["tag"]!);
            var values = json["values"]!.Select(value => NamespacedKey.ForceParse((string)value!)).ToList();
            LethalContent.AddTag(tag, values);
            Log?.LogDebug($"Tag {tag} from {Path.GetFileName(file)}: {values.Count} keys");
        }
    }
}

public static class MoonRegistrationHandler
{
    // The moon's line in the terminal's moons catalogue ("" when the result hides it).
    public static string FormatMoonEntry(DawnMoonInfo moon, TerminalPurchaseResult result)
    {
        if (result.IsHidden) return string.Empty;
        if (moon.HasTag(Tags.Company)) return "* The Company building   //   Buying at [companyBuyingPercent].";
        var weather = moon.Level.currentWeather == LevelWeatherType.None ? "" : $" ({moon.Level.currentWeather})";
        return $"* {MoonName(moon.Level)}{weather}{(result.IsFailure ? " [LOCKED]" : "")}";
    }

    internal static string MoonName(SelectableLevel level) => level.PlanetName[(level.PlanetName.IndexOf(' ') + 1)..];
}
