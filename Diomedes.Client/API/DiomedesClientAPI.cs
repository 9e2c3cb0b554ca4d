/*
 * Exposes the client entry points: a snapshot of the local user, a stats client, and factories
 * that build and register bingo challenges and challenge groups. It also holds the one active
 * knockout factory and the one active race generator factory. Init installs the default
 * generators, and each is built from the settings plus the moons in LethalContent at the time it
 * runs. A later RegisterKnockoutGenerator or ReigsterRaceGenerator call replaces the stored
 * factory. The Define methods run the caller's callback on a fresh builder before building and
 * registering, so all builder calls must happen inside that callback.
 */
using Diomedes.API.Client;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.GameMode.Knockout;
using Diomedes.Client.GameMode.Race;
using Dawn;
using Diomedes.Shared.Data.User;
using Diomedes.API;

namespace Diomedes.Client.API;

public static class DiomedesClientAPI
{
    public const string PLUGIN_GUID = "me.valmetia.diomedes";

    /// <summary>
    /// Builds a new SimpleUser on every read, and returns null while the network manager has no
    /// local user.
    /// </summary>
    public static SimpleUser? LocalUserInfo
    {
        get
        {
            UserInfo? user = DiomedesPlugin.NetworkManager.LocalUser;
            if (user == null)
                return null;
            return new SimpleUser(user.UUID, user.Username, user.DiscordID);
        }
    }

    internal static void Init()
    {
        DiomedesClientAPI.RegisterKnockoutGenerator(DiomedesKeys.DefaultKOClientGenerator, (settings) => {
            return new DefaultClientKnockoutGenerator(settings, LethalContent.Moons.Values.ToList());
        });
        DiomedesClientAPI.ReigsterRaceGenerator(DiomedesKeys.DefaultRaceClientGenerator, (settings) => {
            return new DefaultClientRaceGenerator(settings, LethalContent.Moons.Values.ToList());
        });
    }

    public static IDiomedesAPIClient StatsAPI { get; private set; } = new DiomedesAPIClient();
        
    /// <summary>
    /// The challenge is registered in DiomedesContent.Challenges after Build, and the same instance
    /// is returned.
    /// </summary>
    public static ChallengeInfo DefineBingoChallenge(NamespacedKey<ChallengeInfo> key, Func<BingoChallenge> factory, Action<ChallengeInfoBuilder> callback)
    {
        ChallengeInfoBuilder builder = new(key, factory);
        callback(builder);
        ChallengeInfo info = builder.Build();
        DiomedesContent.Challenges.Register(info);
        return info;
    }

    public static ChallengeGroup DefineBingoChallengeGroup(NamespacedKey<ChallengeGroup> key, Action<ChallengeGroupBuilder> callback)
    {
        ChallengeGroupBuilder builder = new(key);
        callback(builder);
        var group = builder.Build();
        DiomedesContent.ChallengeGroups.Register(group);
        return group;
    }

    /// <summary>
    /// These stay null until Init or a register call sets them.
    /// </summary>
    internal static Func<ClientKnockoutGenSettings, IClientKnockoutGenerator>? currentKnockoutGenerator = null;
    internal static Func<ClientRaceGenSettings, IClientRaceGenerator>? currentRaceGenerator = null; 
    /// <summary>
    /// The key is not stored. Only the last generator passed in is kept, and it overwrites whatever
    /// Init or an earlier call set.
    /// </summary>
    public static void RegisterKnockoutGenerator(NamespacedKey<IClientKnockoutGenerator> key, Func<ClientKnockoutGenSettings, IClientKnockoutGenerator> generator)
    {
        currentKnockoutGenerator = generator;
    }

    public static void ReigsterRaceGenerator(NamespacedKey<IClientRaceGenerator> key, Func<ClientRaceGenSettings, IClientRaceGenerator> generator)
    {
        currentRaceGenerator = generator;
    }
}

public record ClientKnockoutGenSettings(int Seed, bool IncludeDine, int SafeQuotas, int Lives, bool AllowDuplicateMoons, bool AllowDuplicateWeathers);
