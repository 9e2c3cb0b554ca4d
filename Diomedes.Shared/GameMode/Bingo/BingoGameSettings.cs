/*
 * Bingo-mode settings carry no fields. Description returns fixed text, reading consumes no bytes
 * and returns a new instance, and writing emits nothing, so this type adds zero bytes to a packet.
 */
using Diomedes.Shared.GameMode.GameSettings;
using System.Text;

namespace Diomedes.Shared.GameMode.Bingo;

[Athena.PacketSerializable]
public partial class BingoGameSettings : IGameSettings
{
    public GameSettingsType SettingsType => GameSettingsType.Bingo;

    public string Description()
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("Complete challenges along the bingo board to win!");
        sb.AppendLine("5x5 board");
        sb.AppendLine("Lockout Bingo: Once a challenge is completed, no other crew can claim it!");

        return sb.ToString();
    }

    public static BingoGameSettings AthenaReadFrom(BinaryReader reader)
    {
        return new BingoGameSettings();
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
    }
}
