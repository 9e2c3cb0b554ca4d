using Athena;

namespace Diomedes.Shared.GameMode.Knockout;

[PacketSerializable]
public class Placement
{
    public byte CrewID;
    public int ScrapSold;

    public static Placement AthenaReadFrom(BinaryReader reader) => new();
    public void AthenaWriteTo(BinaryWriter writer) {}
}

[PacketSerializable]
public class KnockoutLeaderboard
{
    public Placement[] Placements;
    
    [Obsolete]
    public int SafePlacement;
    public int RemainingCrews;
    
    public static KnockoutLeaderboard AthenaReadFrom(BinaryReader reader) => new();
    public void AthenaWriteTo(BinaryWriter writer) {}
}
