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
        sb.Append("Scrap is not kept between quotas.");
        if (ExcludeCertainWeapons)
            sb.Append(" (Shotguns and knives are excluded)");

        if (AutoSell)
            sb.Append("\nItems are automatically sold.");

        if (AllowSellingDeadPlayers)
            sb.Append("\nDead players can be sold for extra cash.");

        return sb.ToString();
    }
}
