namespace Diomedes.Shared.Data.Settings;

[Athena.PacketSerializable]
public partial class QuotaFormula
{
    public int Starting { get; set; } = 400;
    public int LinearIncrease { get; set; } = 100;

    public int CalculateForQuota(int quota) => Starting + LinearIncrease * quota;

    public string Describe() => $"Quota starts at {Starting} and increases by +{LinearIncrease}";
}
