/*
 * Race-mode settings: a target quota, a QuotaFormula, rules on duplicate moons and weathers, two
 * flags, how many crews can complete and how completions are announced. Description builds the
 * player-facing summary. AthenaWriteTo writes the fields in declaration order and nests the
 * formula through its own AthenaWriteTo, so QuotaFormula's byte layout becomes part of this one
 * and both read paths must stay aligned.
 */
using System.Text;
using Athena;
using Diomedes.Shared.Data.Settings;
using Diomedes.Shared.GameMode.GameSettings;

namespace Diomedes.Shared.GameMode.Race
{
    [PacketSerializable]
    public class RaceGameSettings : IGameSettings
    {
        public int TargetQuota { get; set; } = 3;
        public QuotaFormula Formula { get; set; } = new();
        public bool AllowDuplicateMoonsInQuota { get; set; } = false;
        public bool AllowDuplicateWeathersInQuota { get; set; } = false;
        public bool IncludeDine { get; set; }
        public bool GenerateLocally { get; set; } = false;
        public int MaxCompletions { get; set; } = 1;
        public CompletionBroadcastMode CompletionBroadcast { get; set; } = CompletionBroadcastMode.CrewNewHighest;

        public GameSettingsType SettingsType => GameSettingsType.Race;

        public string Description()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"Race to be the first {MaxCompletions} crew(s) to complete the target quota!");
            sb.AppendLine();
            
            sb.AppendLine($"TargetQuota = {TargetQuota}");
            // A null formula description still produces an empty line, so the later lines keep
            // their position.
            sb.AppendLine(Formula.Describe() ?? "");
            
            sb.AppendLine("Scrap is not kept between quotas");
            sb.AppendLine($"Losing a quota restarts the current one.");

            // Each known broadcast mode adds exactly one line. Any other value throws
            // ArgumentOutOfRangeException, so Description fails on settings whose byte did not
            // match a defined mode.
            switch (CompletionBroadcast)
            {
                case CompletionBroadcastMode.Everytime:
                    sb.AppendLine("Everytime a crew completes a day/quota a message is broadcasted.");
                    break;
                case CompletionBroadcastMode.CrewNewHighest:
                    sb.AppendLine("When a crew reaches a new highest day/quota a message is broadcasted");
                    break;
                case CompletionBroadcastMode.MatchNewHighest:
                    sb.AppendLine("When a crew reaches a new highest day/quota across the entire match, a message is broadcasted.");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            return sb.ToString();
        }

        public static RaceGameSettings AthenaReadFrom(BinaryReader reader)
        {
            var targetQuota = reader.ReadInt32();
            var formula = QuotaFormula.AthenaReadFrom(reader);
            var duplicateMoons = reader.ReadBoolean();
            var duplicateWeathers = reader.ReadBoolean();
            var includeDine = reader.ReadBoolean();
            var generateLocally = reader.ReadBoolean();
            var maxCompletions = reader.ReadInt32();
            // The cast does no range check, so every byte from 0 to 255 is accepted here and only
            // Description rejects undefined values.
            var completionBroadcast = (CompletionBroadcastMode) reader.ReadByte();

            return new RaceGameSettings
            {
                TargetQuota = targetQuota,
                Formula = formula,
                AllowDuplicateMoonsInQuota = duplicateMoons,
                AllowDuplicateWeathersInQuota = duplicateWeathers,
                IncludeDine = includeDine,
                GenerateLocally = generateLocally,
                MaxCompletions = maxCompletions,
                CompletionBroadcast = completionBroadcast
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(TargetQuota);
            // The formula sits second in the stream, so AthenaReadFrom must call
            // QuotaFormula.AthenaReadFrom at the same point.
            Formula.AthenaWriteTo(writer);
            writer.Write(AllowDuplicateMoonsInQuota);
            writer.Write(AllowDuplicateWeathersInQuota);
            writer.Write(IncludeDine);
            writer.Write(GenerateLocally);
            writer.Write(MaxCompletions);
            writer.Write((byte) CompletionBroadcast);
        }
    }
}
