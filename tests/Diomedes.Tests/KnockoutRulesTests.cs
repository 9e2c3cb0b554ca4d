/*
 * Checks two knockout rules inside the booted game. First, the default knockout generator picks
 * moons by tier and reproduces its draws for equal settings. Second, a crew's lives fall when a
 * leaderboard places it below the safe placement. Leaderboards are not sent over the network; they
 * are serialised by Wire, an in-memory connection, and handed straight to the handlers the
 * knockout game registered on it.
 */
using Athena;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Shared;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Tests.Game;

namespace Diomedes.Tests;

// The rules run in the booted game: they read its content and the match the player is in (a knockout lobby of their own).
[Collection(GameCollection.Name)]
public class KnockoutRulesTests(GameFixture _)
{
    [Fact]
    public void TheGeneratorDrawsEarlyMoonsForTheSafeQuotasMidWhileWithinTheLivesLateAfter()
    {
        InKnockout(false, _ =>
        {
            // The first four quotas are expected to be early, mid, late and late. Each quota must
            // have three different moons of its tier.
            var generator = DiomedesClientAPI.currentKnockoutGenerator!(new ClientKnockoutGenSettings(7, false, 1, 2, false, false));
            var quotas = Enumerable.Range(0, 4).Select(_ => generator.GenerateNext().Result).ToList();
            foreach (var (quota, tier) in quotas.Zip(new[] { DiomedesTags.Earlygame, DiomedesTags.Midgame, DiomedesTags.Lategame, DiomedesTags.Lategame }))
            {
                Assert.Equal(3, quota.Days.Select(day => day.MoonKey).Distinct().Count());
                Assert.All(quota.Days, day => Assert.True(Moon(day.MoonKey.Key).HasTag(tier)));
            }
            // A fresh generator with identical settings must draw the same first quota, so
            // generation depends only on its settings.
            var again = DiomedesClientAPI.currentKnockoutGenerator!(new ClientKnockoutGenSettings(7, false, 1, 2, false, false));
            Assert.Equal(quotas[0].Days, again.GenerateNext().Result.Days);

            var moons = LethalContent.Moons.Values.ToList();
            // Keys are sorted, so only the set of late-game moons matters, not the order Filter
            // returns. The second argument decides whether dine is among them.
            Assert.Equal(new[] { "artifice", "embrion", "rend", "titan" }, Keys(DefaultClientGeneratorHelpers.Filter(moons, false, DiomedesTags.Lategame)));
            Assert.Contains("dine", Keys(DefaultClientGeneratorHelpers.Filter(moons, true, DiomedesTags.Lategame)));
            // Only two moons are offered, fewer than the three different moons a quota takes, and
            // this is expected to throw.
            Assert.Throws<Exception>(() => DefaultClientGeneratorHelpers.CreateQuota(new Random(1), false, moons.Take(2).ToList()));
        });
    }

    [Fact]
    public void ACrewBelowTheSafePlacementLosesALifeAndOnceEliminatedNoMore()
    {
        InKnockout(true, knockout =>
        {
            // Adds two empty crews with IDs 1 and 2 beside the player's crew 0, so each
            // leaderboard places three crews.
            knockout.Match.Crews[1] = new CrewInfo { ID = 1, Name = "B", Users = [] };
            knockout.Match.Crews[2] = new CrewInfo { ID = 2, Name = "C", Users = [] };
            // The game is started before handlers are registered, so the leaderboards arrive to a
            // game already in progress.
            knockout.OnGameStart();
            var wire = new Wire();
            knockout.RegisterNetworkHandlers(wire);
            void Place(byte[] order, int remaining) => wire.Deliver(new KnockoutLeaderboardPacket
            {
                SafePlacement = 2,
                Leaderboard = new KnockoutLeaderboard { Placements = order.Select(crew => new Placement { CrewID = crew }).ToArray(), RemainingCrews = remaining },
            });

            // With a safe placement of 2, crew 0 in second place keeps all 3 lives. In the next
            // three boards crew 0 is third each time, so lives go 3 to 2, 2 to 1 and 1 to 0, and
            // it is eliminated.
            Place([1, 0, 2], 3);
            Assert.Equal((3, 3), (knockout.Lives, knockout.AliveCrews));
            Place([1, 2, 0], 3);
            Assert.Equal(2, knockout.Lives);
            Place([1, 2, 0], 3);
            Place([2, 1, 0], 3);
            Assert.True(knockout.IsEliminated());
            // Once eliminated, a further last place leaves lives at 0. Only the count of remaining
            // crews, now 2, is taken from the board.
            Place([2, 1, 0], 2);
            Assert.Equal((0, 2), (knockout.Lives, knockout.AliveCrews));
        });
    }

    /// <summary>
    /// Single throws unless exactly one loaded moon has this key.
    /// </summary>
    private static DawnMoonInfo Moon(string key) => LethalContent.Moons.Values.Single(moon => moon.Key.Key == key);

    private static IEnumerable<string> Keys(IEnumerable<DawnMoonInfo> moons) => moons.Select(moon => moon.Key.Key).Order();

    // Hosts a knockout match for the rule (started when it needs the crew's ship: the match is then in PreMatch), then leaves it.
    private static void InKnockout(bool withShip, Action<ClientKnockoutGame> rule)
    {
        try
        {
            var match = MatchSetup.Host(GameModeType.Knockout);
            if (withShip) MatchSetup.HostGameLobby();
            rule((ClientKnockoutGame)match.GameMode);
        }
        finally { MatchSetup.Leave(); }
    }

    // A connection that hands a packet straight to the handlers registered on it.
    private sealed class Wire : INetworkConnection
    {
        /// <summary>
        /// Every register added by the game under test. Deliver looks a handler up here by packet
        /// ID.
        /// </summary>
        private readonly List<PacketRegister> _registers = new();
        private byte[] _sent = [];

        /// <summary>
        /// A new buffer for every send, so no earlier packet's bytes can leak into the next.
        /// </summary>
        public byte[] RentBuffer() => new byte[4096];
        /// <summary>
        /// Keeps only the written part of the buffer. That copy is what Deliver reads back.
        /// </summary>
        public void SendBuffer(byte[] buffer, int size) => _sent = buffer[..size];
        public void Register(PacketRegister register) => _registers.Add(register);
        public void Unregister(PacketRegister register) => _registers.Remove(register);

        public void Deliver(AthenaPacket packet)
        {
            packet.Send(this);
            using var reader = new BinaryReader(new MemoryStream(_sent));
            var id = reader.ReadPacketID();
            // Single throws if no register, or more than one, handles the ID. Wait makes the
            // handler finish before the test asserts.
            _registers.Single(it => it.handlers.ContainsKey(id)).handlers[id](reader, this).Wait();
        }
    }
}
