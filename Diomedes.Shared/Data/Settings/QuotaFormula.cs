namespace Diomedes.Shared.Data.Settings;

[Athena.PacketSerializable]
public partial class QuotaFormula
{
    public int Starting { get; set; } = 400;
    public int LinearIncrease { get; set; } = 100;

    /// <summary>
    /// Linear in the quota index, and quota 0 gives Starting. With the defaults, quota 2 needs 400
    /// + 100 * 2 = 600.
    /// </summary>
    public int CalculateForQuota(int quota) => Starting + LinearIncrease * quota;

    public string Describe() => $"Quota starts at {Starting} and increases by +{LinearIncrease}";

    public static QuotaFormula AthenaReadFrom(BinaryReader reader)
    {
        var starting = reader.ReadInt32();
        var linearIncrease = reader.ReadInt32();

        return new QuotaFormula
        {
            Starting = starting,
            LinearIncrease = linearIncrease
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Starting);
        writer.Write(LinearIncrease);
    }
}
