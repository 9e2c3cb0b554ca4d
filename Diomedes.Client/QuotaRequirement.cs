namespace Diomedes.Client;

/// <summary>
/// What a game mode wants the profit quota of a quota to be.
/// </summary>
public abstract record QuotaRequirement
{
    /// <summary>
    /// Callers switch on the three sealed records. Records compare by value, so Set(300) equals
    /// Set(300).
    /// </summary>
    public static QuotaRequirement KeepVanilla() => new VanillaQuota();
    public static QuotaRequirement Remove() => new NoQuota();
    public static QuotaRequirement Set(int requirement) => new SetQuota(requirement);

    public sealed record VanillaQuota : QuotaRequirement;
    public sealed record NoQuota : QuotaRequirement;
    public sealed record SetQuota(int Requirement) : QuotaRequirement;
}
