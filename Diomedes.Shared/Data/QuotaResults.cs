/*
 * Records one quota's outcome: the scrap sold as a 32-bit integer and whether the quota passed.
 * They are serialized in that order, as an int followed by a one-byte bool.
 */
using Athena;


namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class QuotaResults
{
    public int ScrapSold { get; init; }
    public bool Passed { get; init; }

    public static QuotaResults AthenaReadFrom(BinaryReader reader)
    {
        var scrapSold = reader.ReadInt32();
        var passed = reader.ReadBoolean();

        return new QuotaResults
        {
            ScrapSold = scrapSold,
            Passed = passed
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(ScrapSold);
        writer.Write(Passed);
    }
}
