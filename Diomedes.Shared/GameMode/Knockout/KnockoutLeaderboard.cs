/*
 * Knockout standings. Placement pairs a one-byte crew ID with the scrap it sold, and
 * KnockoutLeaderboard holds an array of placements plus the obsolete SafePlacement and the
 * remaining crew count. The binary form is an Int32 count, each placement in turn, then the two
 * Int32 fields. Reading rejects counts of 256 or more before allocating the array.
 */
using Athena;

namespace Diomedes.Shared.GameMode.Knockout;

[PacketSerializable]
public class Placement
{
    public byte CrewID;
    public int ScrapSold;

    public static Placement AthenaReadFrom(BinaryReader reader)
    {
        var crewID = reader.ReadByte();
        var scrapSold = reader.ReadInt32();

        return new Placement
        {
            CrewID = crewID,
            ScrapSold = scrapSold
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(CrewID);
        writer.Write(ScrapSold);
    }
}

[PacketSerializable]
public class KnockoutLeaderboard
{
    /// <summary>
    /// Has no default value, so it must be set before AthenaWriteTo, which reads its Length.
    /// </summary>
    public Placement[] Placements;
    
    /// <summary>
    /// Still written and read in the layout. Dropping it on only one side would shift
    /// RemainingCrews in the stream.
    /// </summary>
    [Obsolete]
    public int SafePlacement;
    public int RemainingCrews;
    
    public static KnockoutLeaderboard AthenaReadFrom(BinaryReader reader)
    {
        var length = reader.ReadInt32();

        if (length >= 256)
            throw new AthenaSerializationException($"Placements has a length of {length} exceeding the max 255");

        var placements = new Placement[length];
        for (var i = 0; i < length; i++)
        {
            placements[i] = Placement.AthenaReadFrom(reader);
        }

        var safePlacement = reader.ReadInt32();
        var remainingCrews = reader.ReadInt32();

        return new KnockoutLeaderboard
        {
            Placements = placements,
            SafePlacement = safePlacement,
            RemainingCrews = remainingCrews
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Placements.Length);
        foreach (var placement in Placements)
        {
            placement.AthenaWriteTo(writer);
        }

        writer.Write(SafePlacement);
        writer.Write(RemainingCrews);
    }
}
