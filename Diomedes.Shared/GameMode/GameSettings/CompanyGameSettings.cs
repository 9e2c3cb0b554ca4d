/*
 * Company behaviour stored as a CompanyFlags value, with AlwaysMaxBuyRate as the default.
 * Description adds a line when CanAttack is absent and another when AlwaysMaxBuyRate is present.
 * On the wire the flags are cast to a single byte and read back from one byte, so only the low
 * eight bits survive a round trip.
 */
using System.Text;
using Athena;

namespace Diomedes.Shared.GameMode.GameSettings
{
    [PacketSerializable]
    public class CompanyGameSettings : IGameSettings
    {
        public CompanyFlags Flags { get; set; } = CompanyFlags.AlwaysMaxBuyRate;

        public GameSettingsType SettingsType => GameSettingsType.Company;

        public string Description()
        {
            var sb = new StringBuilder();
            
            if (!Flags.HasFlag(CompanyFlags.CanAttack))
            {
                sb.AppendLine("The company can not attack.");
            }
            
            if (Flags.HasFlag(CompanyFlags.AlwaysMaxBuyRate))
            {
                sb.AppendLine("The company always buys at 100%.");
            }
            
            return sb.ToString();
        }

        public static CompanyGameSettings AthenaReadFrom(BinaryReader reader)
        {
            var flags = (CompanyFlags)reader.ReadByte();

            return new CompanyGameSettings
            {
                Flags = flags
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write((byte)Flags);
        }
    }
}
