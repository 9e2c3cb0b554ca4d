using System;

namespace Diomedes.Shared.Data.User;

[Athena.PacketSerializable]
public partial class CrewInfo
{
    public byte     ID      { get; init; }
    public string   Name    { get; set; } = "A crew";
    public UserInfo[] Users { get; set; } = Array.Empty<UserInfo>();
    public Guid     CaptainUUID { get; set; }
    public DColor   Color   { get; set; } = DColor.FromHexCode("#ffffff");
    
    public override string ToString()
        => $"{Name} (captain: {CaptainUUID})";
}
