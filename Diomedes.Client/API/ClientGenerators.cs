/*
 * Client-side generators for a match: knockout gives one quota per call, race gives all its data
 * at once; the record holds the race generation options.
 */
using System.Threading.Tasks;
using Dawn;
using Diomedes.API;

namespace Diomedes.Client.API;

public interface IClientKnockoutGenerator : INamespaced<IClientKnockoutGenerator>
{
    Task<QuotaInfo> GenerateNext();
}

public interface IClientRaceGenerator : INamespaced<IClientRaceGenerator>
{
    Task<RaceGameData> Generate();
}

public record ClientRaceGenSettings(int Seed, bool IncludeDine, int TargetQuota, bool AllowDuplicateMoons, bool AllowDuplicateWeathers);
