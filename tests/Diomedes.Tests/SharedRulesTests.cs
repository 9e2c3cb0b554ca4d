using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Shared.GameMode.Race;
using Diomedes.Shared.Util;
using Diomedes.Shared.Util.Extensions;

namespace Diomedes.Tests;

public class SharedRulesTests
{
    [Fact]
    public void ChatFilterCensorsWholeWordsOnly()
    {
        var filter = new ChatFilter(["heck"]);

        // Only whole words are censored, in any letter case, with one asterisk per letter.
        // "heckling" and the punctuation are left as they were.
        Assert.Equal("what the **** is heckling, ****?", filter.Filter("what the heck is heckling, HECK?"));
    }

    [Fact]
    public void DayResultsOrderByQuotaThenDay()
    {
        DayResults Day(byte quota, byte day) => new() { Quota = quota, Day = day };

        // Ordering is by quota first and then by day, so quota 2 day 0 comes after quota 1 day 2.
        // Equal results are neither greater nor smaller.
        Assert.True(Day(1, 2) > Day(1, 1));
        Assert.True(Day(2, 0) > Day(1, 2));
        Assert.True(Day(1, 2) < Day(2, 0));
        Assert.False(Day(1, 1) > Day(1, 1));
        Assert.False(Day(1, 1) < Day(1, 1));
    }

    [Fact]
    public void DaysCompareByTheirSeedAndAgainstNull()
    {
        DayInfo? none = null;
        var day = new DayInfo { Seed = 7, MoonKey = "rend" };

        // Days are equal when their seeds are equal; the moon key plays no part.
        Assert.True(day == new DayInfo { Seed = 7, MoonKey = "titan" });
        Assert.True(day != new DayInfo { Seed = 8, MoonKey = "rend" });
        // Comparing with null on either side must work without throwing.
        Assert.True(day != null && none == null && null != day);
    }

    [Fact]
    public void HelpersFormatOrdinalsDifferencesAndLists()
    {
        // 11, 12 and 13 take "th", and so does 112, while 21 and 123 take "st" and "rd".
        Assert.Equal(["1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "112th", "123rd"],
            new[] { 1, 2, 3, 4, 11, 12, 13, 21, 112, 123 }.Select(DiomedesHelpers.ToOrdinal));

        // The second value minus the first, with a sign unless it is zero.
        Assert.Equal("0", DiomedesHelpers.ToFormattedDifference(300, 300));
        Assert.Equal("+50", DiomedesHelpers.ToFormattedDifference(300, 350));
        Assert.Equal("-120", DiomedesHelpers.ToFormattedDifference(300, 180));

        Assert.Equal("", DiomedesHelpers.ToNaturalList([]));
        Assert.Equal("Alice", DiomedesHelpers.ToNaturalList(["Alice"]));
        Assert.Equal("Alice and Bob", DiomedesHelpers.ToNaturalList(["Alice", "Bob"]));
        Assert.Equal("Alice, Bob and Carol", DiomedesHelpers.ToNaturalList(["Alice", "Bob", "Carol"]));
    }

    /// <summary>
    /// Both properties carry GameSettingsRef with their type, and TryUpdateGameSettings chooses
    /// between them by that attribute.
    /// </summary>
    private sealed class TwoSettingsGame : IGameMode
    {
        [GameSettingsRef(GameSettingsType.Knockout)]
        public KnockoutGameSettings Knockout { get; set; } = new();

        [GameSettingsRef(GameSettingsType.ScrapClear)]
        public ScrapClearSettings ScrapClear { get; set; } = new();
    }

    [Fact]
    public void TryUpdateGameSettingsPicksThePropertyByItsSettingsType()
    {
        var game = new TwoSettingsGame();
        var knockout = game.Knockout;
        var stream = new MemoryStream();
        new ScrapClearSettings { AutoSell = false, AllowSellingDeadPlayers = true }.AthenaWriteTo(new BinaryWriter(stream));
        stream.Position = 0;

        // The settings are read into the existing ScrapClear object, which is returned. The
        // knockout settings stay the same object.
        Assert.True(DiomedesHelpers.TryUpdateGameSettings(game, GameSettingsType.ScrapClear, new BinaryReader(stream), out var settings));
        Assert.Same(game.ScrapClear, settings);
        Assert.False(game.ScrapClear.AutoSell);
        Assert.True(game.ScrapClear.AllowSellingDeadPlayers);
        Assert.Same(knockout, game.Knockout);

        // With no Race property on the game, it returns false and null.
        Assert.False(DiomedesHelpers.TryUpdateGameSettings(game, GameSettingsType.Race, new BinaryReader(stream), out settings));
        Assert.Null(settings);
    }

    private sealed class FixedRandom(int roll) : Random
    {
        public (int Min, int Max) Asked;

        public override int Next(int minValue, int maxValue)
        {
            // Records the range asked for and always returns the fixed roll.
            Asked = (minValue, maxValue);
            return roll;
        }
    }

    [Fact]
    public void NextWeightedPicksTheFirstItemWhoseRunningWeightReachesTheRoll()
    {
        List<PossibleChoice<string>> choices = [new("a", 2), new("b", 3), new("c", 5)];

        string Pick(int roll) => new FixedRandom(roll).NextWeighted(choices).Value;

        // Weights 2, 3 and 5 give running totals of 2, 5 and 10. Rolls 1 to 2 pick a, 3 to 5 pick
        // b, and 6 to 10 pick c.
        Assert.Equal(["a", "a", "b", "b", "c", "c"], new[] { 1, 2, 3, 5, 6, 10 }.Select(Pick));
        var random = new FixedRandom(0);
        random.NextWeighted(choices);
        // Next is asked for 1 up to 11, exclusive at the top, so the roll runs from 1 to the total
        // weight of 10.
        Assert.Equal((1, 11), random.Asked);
    }

    [Fact]
    public void SessionTokensDifferAndHashStably()
    {
        var first = SessionTokenHelpers.GenerateSessionToken();
        var second = SessionTokenHelpers.GenerateSessionToken();

        Assert.NotEqual(first, second);
        // A token is 32 random bytes in Base64.
        Assert.Equal(32, Convert.FromBase64String(first).Length);
        Assert.Equal(SessionTokenHelpers.HashSessionToken(first), SessionTokenHelpers.HashSessionToken(first));
        Assert.NotEqual(SessionTokenHelpers.HashSessionToken(first), SessionTokenHelpers.HashSessionToken(second));
        // Pins the hash of "test" to a fixed lowercase hex digest, so any change to the hashing
        // shows up here.
        Assert.Equal("9f86d081884c7d659a2feaa0c55ad015a3bf4f1b2b0b822cd15d6c15b0f00a08", SessionTokenHelpers.HashSessionToken("test"));
    }

    [Fact]
    public void SettingsDescriptionsFollowTheirOptions()
    {
        Assert.Equal("Scrap is not kept between quotas. (Shotguns and knives are excluded)\nItems are automatically sold.",
            new ScrapClearSettings().Description());
        Assert.Equal("Scrap is not kept between quotas.\nDead players can be sold for extra cash.",
            new ScrapClearSettings { ExcludeCertainWeapons = false, AutoSell = false, AllowSellingDeadPlayers = true }.Description());

        Assert.Equal("Starting Credits: 60", new MainGameSettings().Description());
        Assert.Equal("Starting Credits: 5\nVanilla Logging is enabled (Should only be enabled for debug purposes).\nOvertime is enabled.",
            new MainGameSettings { StartingCredits = 5, AllowVanillaLogging = true, AllowOvertime = true }.Description());

        var nl = Environment.NewLine;
        Assert.Equal($"The company can not attack.{nl}The company always buys at 100%.{nl}", new CompanyGameSettings().Description());
        // With only CanAttack set, both default company lines disappear and the text is empty.
        Assert.Equal("", new CompanyGameSettings { Flags = CompanyFlags.CanAttack }.Description());

        Assert.Equal($"Players can talk to eachother from any distance{nl}", new ChatGameSettings().Description());
        Assert.Equal($"The dead can talk with the living{nl}", new ChatGameSettings { GlobalChat = false, DeadAliveTalk = true }.Description());
    }

    [Fact]
    public void KnockoutDescriptionNamesLivesCutoffAndSafeQuotas()
    {
        // A safe percentage of 0.75 is described as the bottom 25% losing a life. Safe quotas of
        // 0, 1 and 3 give the none, singular and plural wordings.
        string Describe(int safeQuotas) => new KnockoutGameSettings { Lives = 2, SafePercentage = 0.75f, SafeQuotas = safeQuotas }.Description();

        Assert.Contains("2 lives", Describe(0));
        Assert.Contains("Bottom 25% lose a life.", Describe(0));
        Assert.Contains("No safe quota.", Describe(0));
        Assert.Contains("First quota no lives are lost.", Describe(1));
        Assert.Contains("First 3 quotas have no lives lost.", Describe(3));
    }

    [Fact]
    public void RaceDescriptionNamesTheBroadcastMode()
    {
        string Describe(CompletionBroadcastMode mode) => new RaceGameSettings { CompletionBroadcast = mode, MaxCompletions = 2 }.Description();

        Assert.Contains("Race to be the first 2 crew(s)", Describe(CompletionBroadcastMode.Everytime));
        // The default formula is described as starting at 400 and increasing by 100.
        Assert.Contains("Quota starts at 400 and increases by +100", Describe(CompletionBroadcastMode.Everytime));
        Assert.Contains("Everytime a crew completes", Describe(CompletionBroadcastMode.Everytime));
        Assert.Contains("When a crew reaches a new highest day/quota a message", Describe(CompletionBroadcastMode.CrewNewHighest));
        Assert.Contains("across the entire match", Describe(CompletionBroadcastMode.MatchNewHighest));
        // A mode value outside the enum throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => Describe((CompletionBroadcastMode)99));
    }
}
