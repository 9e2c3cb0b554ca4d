/*
 * Replaces the moon catalogue terminal page with the match schedule during a match, and starts the
 * game mode's day state when the terminal starts. The race branch takes the quota at index
 * timesFulfilledQuota from the race game data; the knockout branch uses the knockout quota data.
 * Both render their days through BuildRaceGameDataMoonCatalogue, which marks the day matching
 * StartOfRoundPatch.CurrentDay.
 */
using System.Text;
using Dawn;
using Dawn.Internal;
using Dawn.Utils;
using Diomedes.Client.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Race;

namespace Diomedes.Client.Patch;

internal static class TerminalPatch {
    internal static void Init() {
        On.Terminal.TextPostProcess += SetMoonCatalogue;
        On.Terminal.Start += SetFirstDayInRace;
    }

    private static string SetMoonCatalogue(On.Terminal.orig_TextPostProcess orig, Terminal self,
        string modifieddisplaytext, TerminalNode node) {
        var originalText = orig.Invoke(self, modifieddisplaytext, node);
        // Only the moon catalogue node is rewritten. In a match, vanilla's text for that node is
        // discarded and the builder's text is returned instead.
        if (node != TerminalRefs.MoonCatalogueNode) return originalText;
        if (DiomedesPlugin.CurrentMatch == null) return originalText;

        var text = new StringBuilder(256);
        if (DiomedesPlugin.CurrentMatch.GameMode is ClientRaceGame raceGame) {
            var gameData = raceGame.GameData;
            if (gameData == null) {
                // Shown until race game data has arrived; knockout below follows the same pattern
                // for its quota data.
                text.Append("\n\n(waiting to recieve the moon schedule)\n\n");
            } else {
                // Replace acts on the whole builder built so far, filling the percentage
                // placeholder in the company entry; a buying rate of 0.8 gives 80%.
                text
                    .Append("\n\nWelcome to the exomoons schedule.")
                    .Append("\nThe ship will autopilot to the correct moon for the day but the Company building can be travelled to any time.")
                    .Append("\nThe schedule will change after successfully fufilling the profit quota and should be checked regularly.\n\n")
                    .Append(MoonRegistrationHandler.FormatMoonEntry(LethalContent.Moons[MoonKeys.Gordion], TerminalPurchaseResult.Success()))
                    .Replace("[companyBuyingPercent]",
                        $"{Mathf.RoundToInt(StartOfRound.Instance.companyBuyingRate * 100)}%")
                    .Append("\n\n")
                    .Append(BuildRaceGameDataMoonCatalogue(gameData.Quotas[TimeOfDayRefs.Instance.timesFulfilledQuota]));
            }
        }

        if (DiomedesPlugin.CurrentMatch.GameMode is ClientKnockoutGame knockoutGame) {
            var quotaData = knockoutGame.QuotaData;
            if (quotaData == null) {
                text.Append("\n\n(waiting for other crews to be ready..)\n\n");
            } else {
                text
                    .Append("\n\nWelcome to the exomoons schedule.")
                    .Append("\nThe ship will autopilot to the correct moon for the day.")
                    .Append(
                        "\nThe schedule will change after the profit quota and should be checked regularly.")
                    .Append("\n\n")
                    .Append(BuildRaceGameDataMoonCatalogue(quotaData));
            }
        }

        return text.ToString();
    }

    private static string BuildRaceGameDataMoonCatalogue(QuotaInfo info) {
        var builder = new List<string>();
        // Pairs each day with its zero-based index i. Index 0 prints Day 1 and is marked (Today)
        // when CurrentDay is 0; a CurrentDay of -1 marks no day.
        foreach (var (day, i) in info.Days.Select((x, y) => (x, y))) {
            // The moon key string is force-parsed into a namespaced key and looked up in the moon
            // registry.
            var moon = LethalContent.Moons[NamespacedKey.ForceParse(day.MoonKey).AsTyped<DawnMoonInfo>()];
            var weather = day.WeatherKey.ToCapitalized();
            // An empty or null weather key prints None in place of the capitalised key.
            if (string.IsNullOrEmpty(day.WeatherKey)) weather = "None";
            var todayText = StartOfRoundPatch.CurrentDay == i ? " (Today)" : "";
            
            builder.Add($"* Day {i + 1}{todayText}: ");
            builder.Add("|   " + moon.Level.PlanetName + " (" + moon.Level.riskLevel + ")");
            builder.Add("|   Forecast: " + weather);
            builder.Add("");
        }

        // Each day contributes four lines, the last one empty, so entries end up separated by a
        // blank line.
        return string.Join('\n', builder);
    }

    private static void SetFirstDayInRace(On.Terminal.orig_Start orig, Terminal self) {
        orig.Invoke(self);
        if (DiomedesPlugin.CurrentMatch == null) return;

        DiomedesPlugin.CurrentMatch.GameMode.OnInitDay(TimeOfDay.Instance.timesFulfilledQuota, 0);
    }
}
