/*
 * Marks a point in a run by quota number and day, one byte each. It prints as text like "Q2D3",
 * orders by quota first, and serializes as the quota byte then the day byte.
 */
namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class DayResults
{
    public byte Quota { get; init; }
    public byte Day { get; init; }
    
    public override string ToString() => $"Q{Quota}D{Day}";

    /// <summary>
    /// Quota decides unless equal, and only then day does, so Q3D1 &gt; Q2D5 is true; for equal
    /// values both &gt; and &lt; return false.
    /// </summary>
    public static bool operator >(DayResults r1, DayResults r2)
    {
        if (r1.Quota != r2.Quota)
            return r1.Quota > r2.Quota;
        if (r1.Day > r2.Day)
            return true;
        return false;
    }

    public static bool operator <(DayResults r1, DayResults r2)
    {
        if (r1.Quota != r2.Quota)
            return r1.Quota < r2.Quota;
        if (r1.Day < r2.Day)
            return true;
        return false;
    }

    public static DayResults AthenaReadFrom(BinaryReader reader)
    {
        var quota = reader.ReadByte();
        var day = reader.ReadByte();

        return new DayResults
        {
            Quota = quota,
            Day = day
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Quota);
        writer.Write(Day);
    }
}
