/*
 * Checks the binary serialisation of shared data without the game. RoundTrip calls each type's
 * AthenaWriteTo and AthenaReadFrom through reflection and compares JSON of the original and the
 * copy. Other tests check the length limits for strings and arrays, and send two packets through
 * CapturingConnection to read them back after their packet ID.
 */
using System.Text;
using Athena;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.Settings;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.Bingo;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Shared.Packets;
using Newtonsoft.Json;

namespace Diomedes.Tests;

public class SerializationTests
{
    private static BinaryReader Written(Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        // leaveOpen lets disposing the writer flush it without closing the stream, which is then
        // rewound for reading.
        using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            write(writer);
        stream.Position = 0;
        return new BinaryReader(stream);
    }

    private static object RoundTrip(object value)
    {
        var type = value.GetType();
        var reader = Written(writer => type.GetMethod("AthenaWriteTo")!.Invoke(value, [writer]));
        var read = type.GetMethod("AthenaReadFrom")!.Invoke(null, [reader])!;
        // The reader must have consumed every written byte, so a reader that stops early or a
        // writer that adds extra bytes both fail.
        Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        return read;
    }

    /// <summary>
    /// Keys hold both coordinates, so swapping the axes would be caught. Namespace IDs alternate
    /// like a checkerboard: (0,0) is 0 and (0,1) is 1.
    /// </summary>
    private static BingoBoard Board(int size)
    {
        var squares = new BingoSquare[size, size];
        for (var x = 0; x < size; x++)
            for (var y = 0; y < size; y++)
                squares[x, y] = new BingoSquare { Key = $"challenge_{x}_{y}", NamespaceID = (byte)((x + y) % 2) };
        return new BingoBoard { Namespaces = ["diomedes", "other_mod"], Squares = squares };
    }

    [Fact]
    public void EveryCarriedClassRoundTrips()
    {
        var alice = new UserInfo { Username = "Alice", UUID = Guid.NewGuid(), SteamId = 76561198000000001, DiscordID = "1234" };
        var guest = new UserInfo { Username = "Bob", UUID = Guid.NewGuid(), SteamId = 2 };
        var crew = new CrewInfo { ID = 3, Name = "Owls", Users = [alice, guest], CaptainUUID = alice.UUID, Color = DColor.FromHexCode("#12ab34") };
        object[] values =
        [
            new ChatMessage { Sender = "Alice", Target = ChatTarget.Crew, Message = "hello crew" },
            new ChatRequest { Target = ChatTarget.Global, Message = "hi all" },
            DColor.FromHexCode("#fe0a7b"),
            new DayResults { Quota = 2, Day = 1 },
            new MatchInfo { JoinCode = 4242, Name = "Cup", GameMode = GameModeType.Bingo, Crews = [crew], HostUUID = alice.UUID, IsDaily = true, IsComp = true },
            new QuotaResults { ScrapSold = 512, Passed = true },
            new ServerInfo { Version = "1.2.3", DiscordClientID = "998877" },
            new QuotaFormula { Starting = 150, LinearIncrease = 75 },
            crew,
            alice,
            guest,
            Board(3),
            new BingoSquare { Key = "drown_inside", NamespaceID = 4 },
            new BingoGameSettings(),
            new ScrapClearSettings { ExcludeCertainWeapons = false, AutoSell = false, AllowSellingDeadPlayers = true },
            new ActiveClientRestriction { LiftedAt = "2030-01-01" },
            new ClientRestrictions { Text = new ActiveClientRestriction { LiftedAt = "2030-01-01" }, Competitive = new ActiveClientRestriction { LiftedAt = "" } },
        ];

        foreach (var value in values)
            Assert.Equal(JsonConvert.SerializeObject(value), JsonConvert.SerializeObject(RoundTrip(value)));
    }

    [Fact]
    public void OverLongStringsAndArraysAreRefused()
    {
        var longest = new ChatMessage { Sender = new string('a', 127) };
        // A 127-character sender comes back unchanged, but 128 characters must throw, either on
        // writing or on reading, since both happen inside the lambda.
        Assert.Equal(longest.Sender, ChatMessage.AthenaReadFrom(Written(longest.AthenaWriteTo)).Sender);

        var tooLong = new ChatMessage { Sender = new string('a', 128) };
        Assert.Throws<AthenaSerializationException>(() => ChatMessage.AthenaReadFrom(Written(tooLong.AthenaWriteTo)));

        // 256 users in one crew is over the array limit and must also throw.
        var tooMany = new CrewInfo { Users = Enumerable.Range(0, 256).Select(_ => new UserInfo()).ToArray() };
        Assert.Throws<AthenaSerializationException>(() => CrewInfo.AthenaReadFrom(Written(tooMany.AthenaWriteTo)));
    }

    private sealed class CapturingConnection : INetworkConnection
    {
        public byte[] Sent = [];

        /// <summary>
        /// 64 KiB is large enough for the 5 by 5 board packet.
        /// </summary>
        public byte[] RentBuffer() => new byte[64 * 1024];
        public void SendBuffer(byte[] buffer, int size) => Sent = buffer[..size];
        public void Register(PacketRegister register) { }
        public void Unregister(PacketRegister register) { }
    }

    private static BinaryReader SentBy(AthenaPacket packet, PacketID id)
    {
        var conn = new CapturingConnection();
        packet.Send(conn);
        var reader = new BinaryReader(new MemoryStream(conn.Sent));
        // The packet ID must come first, and the reader is returned positioned just after it,
        // ready for AthenaReadFrom.
        Assert.Equal(id, reader.ReadPacketID());
        return reader;
    }

    [Fact]
    public void BingoBoardPacketKeepsAllSquares()
    {
        var board = BingoBoardPacket.AthenaReadFrom(SentBy(new BingoBoardPacket { Board = Board(5) }, BingoBoardPacket.ID)).Board;

        Assert.Equal(["diomedes", "other_mod"], board.Namespaces);
        Assert.Equal(5, board.Squares.GetLength(0));
        Assert.Equal(5, board.Squares.GetLength(1));
        for (var x = 0; x < 5; x++)
            for (var y = 0; y < 5; y++)
            {
                Assert.Equal($"challenge_{x}_{y}", board.Squares[x, y].Key);
                Assert.Equal((x + y) % 2, board.Squares[x, y].NamespaceID);
            }
    }

    [Fact]
    public void KnockoutLeaderboardPacketKeepsPlacements()
    {
        var sent = new KnockoutLeaderboardPacket
        {
            Leaderboard = new KnockoutLeaderboard
            {
                Placements = [new Placement { CrewID = 2, ScrapSold = 900 }, new Placement { CrewID = 1, ScrapSold = 400 }],
                RemainingCrews = 2
            },
            SafePlacement = 1
        };

        var read = KnockoutLeaderboardPacket.AthenaReadFrom(SentBy(sent, KnockoutLeaderboardPacket.ID));

        Assert.Equal(1, read.SafePlacement);
        Assert.Equal(2, read.Leaderboard.RemainingCrews);
        // CrewID is cast to int so the tuples compare with the int literals.
        Assert.Equal([(2, 900), (1, 400)], read.Leaderboard.Placements.Select(it => ((int)it.CrewID, it.ScrapSold)));
    }
}
