/*
 * General game settings: starting credits, with a default of 60, and two flags for vanilla logging
 * and overtime. Description starts with the credit line and appends a line for each enabled flag,
 * joining them with "\n" rather than the platform newline. The binary order is logging flag, Int32
 * credits, then overtime flag. That order differs from the property order, so AthenaReadFrom and
 * AthenaWriteTo must be kept in step.
 */
using System.Text;
using Athena;

namespace Diomedes.Shared.GameMode.GameSettings
{
    [PacketSerializable]
    public class MainGameSettings : IGameSettings
    {
        public int StartingCredits { get; set; } = 60;
        
        public GameSettingsType SettingsType => GameSettingsType.Main;

        public bool AllowVanillaLogging { get; set; } = false;
        public bool AllowOvertime { get; set; } = false;

        public string Description()
        {
            var sb = new StringBuilder();
            sb.Append("Starting Credits: ");
            sb.Append(StartingCredits);

            if (AllowVanillaLogging)
            {
                sb.Append("\nVanilla Logging is enabled (Should only be enabled for debug purposes).");
            }

            if (AllowOvertime)
            {
                sb.Append("\nOvertime is enabled.");
            }

            return sb.ToString();
        }

        public static MainGameSettings AthenaReadFrom(BinaryReader reader)
        {
            var allowVanillaLogging = reader.ReadBoolean();
            var startingCredits = reader.ReadInt32();
            var allowOvertime = reader.ReadBoolean();
            
            return new MainGameSettings
            {
                AllowVanillaLogging = allowVanillaLogging,
                StartingCredits = startingCredits,
                AllowOvertime = allowOvertime
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(AllowVanillaLogging);
            writer.Write(StartingCredits);
            writer.Write(AllowOvertime);
        }
    }
}
