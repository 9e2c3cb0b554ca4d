/*
 * Settings for the scrap-clear game mode are three toggles: weapon exclusion and auto-selling are
 * on by default, and selling dead players is off. Description turns the toggles into player-facing
 * text, and they are serialized as three one-byte bools in declaration order.
 */
using System.Linq;
using System.Text;

namespace Diomedes.Shared.GameMode.GameSettings;

[Athena.PacketSerializable]
public partial class ScrapClearSettings : IGameSettings
{
    public bool ExcludeCertainWeapons { get; set; } = true;
    public bool AutoSell { get; set; } = true;
    public bool AllowSellingDeadPlayers { get; set; }

    public GameSettingsType SettingsType => GameSettingsType.ScrapClear;

    public string Description()
    {
        var sb = new StringBuilder();
        // Each enabled option adds text: the weapon note stays on the first line, while the others
        // start new lines. With the defaults the result is two lines.
        sb.Append("Scrap is not kept between quotas.");
        if (ExcludeCertainWeapons)
            sb.Append(" (Shotguns and knives are excluded)");

        if (AutoSell)
            sb.Append("\nItems are automatically sold.");

        if (AllowSellingDeadPlayers)
            sb.Append("\nDead players can be sold for extra cash.");

        return sb.ToString();
    }

    public static ScrapClearSettings AthenaReadFrom(BinaryReader reader)
    {
        var excludeCertainWeapons = reader.ReadBoolean();
        var autoSell = reader.ReadBoolean();
        var allowSellingDeadPlayers = reader.ReadBoolean();

        return new ScrapClearSettings
        {
            ExcludeCertainWeapons = excludeCertainWeapons,
            AutoSell = autoSell,
            AllowSellingDeadPlayers = allowSellingDeadPlayers
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(ExcludeCertainWeapons);
        writer.Write(AutoSell);
        writer.Write(AllowSellingDeadPlayers);
    }
}
