// Replacement for DawnLib (not served here), written from Diomedes' calls: Dawn.Internal's references to the game's live
// instances (the ship's StartOfRound, TimeOfDay, Terminal and lever) and the terminal's moons catalogue node.
using UnityEngine;

namespace Dawn.Internal;

public static class StartOfRoundRefs
{
    public static StartOfRound Instance => StartOfRound.Instance;
}

public static class TimeOfDayRefs
{
    public static TimeOfDay Instance => TimeOfDay.Instance;
}

public static class TerminalRefs
{
    private static Terminal? _instance;
    public static Terminal Instance => _instance != null ? _instance : _instance = UnityEngine.Object.FindObjectOfType<Terminal>();

    // The node the word "moons" opens.
    public static TerminalNode? MoonCatalogueNode => Instance?.terminalNodes.allKeywords.FirstOrDefault(k => k.word == "moons")?.specialKeywordResult;
}

public static class StartMatchLeverRefs
{
    private static StartMatchLever? _instance;
    public static StartMatchLever Instance => _instance != null ? _instance : _instance = UnityEngine.Object.FindObjectOfType<StartMatchLever>();
}
