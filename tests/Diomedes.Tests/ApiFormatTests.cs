/*
 * Checks the JSON format of the shared API types under DiomedesAPI.JSONSettings. It covers how
 * DiomedesKey parses and prints a "namespace:key" string, and how records write keys as those
 * strings and crew IDs as bare numbers. Each record must also read back equal to what was written.
 * A Match round trip checks that its game data comes back as BingoGameData with its board and
 * events intact.
 */
using System.Text.Json;
using Diomedes.API;

namespace Diomedes.Tests;

public class ApiFormatTests
{
    [Fact]
    public void DiomedesKeyParsesWithOrWithoutNamespace()
    {
        Assert.Equal(new DiomedesKey("diomedes", "visit_titan"), DiomedesKey.Parse("diomedes:visit_titan"));
        // A key with no namespace falls into "lethal_company", which is what IsVanilla then
        // reports true for.
        Assert.Equal(new DiomedesKey("lethal_company", "titan"), DiomedesKey.Parse("titan"));
        Assert.True(DiomedesKey.Parse("titan").IsVanilla());
        Assert.True(DiomedesKey.Parse("diomedes:visit_titan").IsDiomedes());
        Assert.Equal("diomedes:visit_titan", DiomedesKey.Parse("diomedes:visit_titan").ToString());
    }

    [Fact]
    public void RecordsUseKeyStringsAndCrewNumbersInJson()
    {
        var completed = new BingoChallengeCompleted(new DateTime(2025, 3, 4, 5, 6, 7, DateTimeKind.Utc), new CrewID(3), new DiomedesKey("diomedes", "drown_inside"));

        var json = JsonSerializer.Serialize(completed, DiomedesAPI.JSONSettings);

        // The UTC DateTime is written with a trailing Z, crewID is a plain number and not a nested
        // object, and challengeKey uses the same "namespace:key" form that Parse reads.
        Assert.Equal("""{"timestamp":"2025-03-04T05:06:07Z","crewID":3,"challengeKey":"diomedes:drown_inside"}""", json);
        Assert.Equal(completed, JsonSerializer.Deserialize<BingoChallengeCompleted>(json, DiomedesAPI.JSONSettings));

        var captain = new SimpleUser(Guid.Empty, "Alice", "1234");
        // The crew is serialized and read back in one step. Its scalar fields are compared as a
        // tuple, and Players is compared separately as a sequence on the next line.
        var crew = JsonSerializer.Deserialize<Crew>(JsonSerializer.Serialize(new Crew(new CrewID(7), "Owls", captain, [captain]), DiomedesAPI.JSONSettings), DiomedesAPI.JSONSettings)!;
        Assert.Equal((new CrewID(7), "Owls", captain), (crew.CrewID, crew.Name, crew.Captain));
        Assert.Equal([captain], crew.Players);

        var results = new DayResults(1, 2, 300, 450, [], DayResults.Flags.Apparatus);
        // The flag is written under "extra" as the lowercase name "apparatus", not as a number.
        Assert.Contains("\"extra\":\"apparatus\"", JsonSerializer.Serialize(results, DiomedesAPI.JSONSettings));
    }

    [Fact]
    public void AMatchKeepsItsBingoBoardAndEventsInJson()
    {
        var key = new DiomedesKey("diomedes", "visit_titan");
        var completed = new BingoChallengeCompleted(new DateTime(2025, 3, 4, 5, 6, 7, DateTimeKind.Utc), new CrewID(2), key);
        // The board is one row holding one square, and the single event names the same key and
        // crew as the winner.
        var match = new Match(9, Diomedes.API.MatchType.Bingo, [], new BingoGameData(new BingoBoard([[new BingoSquare(key)]]), new CrewID(2)), [completed]);

        var read = JsonSerializer.Deserialize<Match>(JsonSerializer.Serialize(match, DiomedesAPI.JSONSettings), DiomedesAPI.JSONSettings)!;

        // IsType fails unless GameData reads back as the concrete BingoGameData.
        var data = Assert.IsType<BingoGameData>(read.GameData);
        Assert.Equal((key, new CrewID(2)), (data.Board.Squares[0][0].ChallengeKey, data.WinningCrew));
        Assert.Equal([completed], read.Events);
    }
}
