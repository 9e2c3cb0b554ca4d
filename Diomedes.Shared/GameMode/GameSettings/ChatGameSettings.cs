/*
 * Chat rules for a game: whether players can talk to each other from any distance and whether the
 * dead can talk with the living. Description adds one line per enabled option, so with both
 * options off it returns an empty string. AthenaReadFrom and AthenaWriteTo exchange the two flags
 * as booleans in the same order.
 */
using System.Text;
using Athena;

namespace Diomedes.Shared.GameMode.GameSettings
{
    [PacketSerializable]
    public class ChatGameSettings : IGameSettings
    {
        public bool GlobalChat { get; set; } = true;
        public bool DeadAliveTalk { get; set; } = false;

        public GameSettingsType SettingsType => GameSettingsType.Chat;

        public string Description()
        {
            var sb = new StringBuilder();
            if (GlobalChat)
            {
                sb.AppendLine("Players can talk to eachother from any distance");
            }

            if (DeadAliveTalk)
            {
                sb.AppendLine("The dead can talk with the living");
            }

            return sb.ToString();
        }

        public static ChatGameSettings AthenaReadFrom(BinaryReader reader)
        {
            var globalChat = reader.ReadBoolean();
            var deadAliveTalk = reader.ReadBoolean();

            return new ChatGameSettings
            {
                GlobalChat = globalChat,
                DeadAliveTalk = deadAliveTalk
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(GlobalChat);
            writer.Write(DeadAliveTalk);
        }
    }
}
