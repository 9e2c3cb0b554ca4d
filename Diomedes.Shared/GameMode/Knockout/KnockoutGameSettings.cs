/*
 * Settings for the knockout mode: a life count, a depreciation factor, a safe fraction, a number
 * of opening safe quotas, two flags and an OddStratergy value. Description turns only the lives,
 * the safe fraction and the safe quotas into player text. The other fields appear only in the
 * binary form, which AthenaReadFrom and AthenaWriteTo exchange in declaration order, with
 * OddStratergy as one byte.
 */
using System.Text;
using Athena;
using Diomedes.Shared.GameMode.GameSettings;

namespace Diomedes.Shared.GameMode.Knockout;

[PacketSerializable]
public class KnockoutGameSettings : IGameSettings
{
    public int Lives { get; set; } = 3;
    public float DepreciationFactor { get; set; } = 0.4f;
    /// <summary>
    /// A fraction from 0 to 1, not a percent. Description prints its complement as the losing
    /// share.
    /// </summary>
    public float SafePercentage { get; set; } = 0.5f;
    public int SafeQuotas { get; set; } = 0;
    public bool IncludeDine { get; set; }
    public bool GenerateLocally { get; set; } = false;
    public KnockoutOddStratergy OddStratergy { get; set; }

    public GameSettingsType SettingsType => GameSettingsType.Knockout;

    public string Description()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("Fight to collect the most scrap in a quota, or lose a life and face elimination...");
        sb.AppendLine();

        sb.AppendLine($"{Lives} lives");
        // SafePercentage 0.5 gives 1 - 0.5 = 0.5 and "Bottom 50% lose a life."; 0.7 gives 0.3 and
        // "Bottom 30% lose a life.".
        sb.AppendLine("Bottom " + DiomedesHelpers.ToPercentage(1 - SafePercentage) + " lose a life.");
        // Zero and one each get their own wording, and larger counts use the plural sentence, so 2
        // gives "First 2 quotas have no lives lost.".
        if (SafeQuotas == 0)
        {
            sb.AppendLine("No safe quota.");
        }
        else if (SafeQuotas == 1)
        {
            sb.AppendLine("First quota no lives are lost.");
        }
        else
        {
            sb.AppendLine($"First {SafeQuotas} quotas have no lives lost.");
        }
        
        sb.AppendLine("Scrap is not kept between quotas");

        return sb.ToString();
    }

    public static KnockoutGameSettings AthenaReadFrom(BinaryReader reader)
    {
        var lives = reader.ReadInt32();
        var depreciationFactor = reader.ReadSingle();
        var safePercentage = reader.ReadSingle();
        var safeQuotas = reader.ReadInt32();
        var includeDine = reader.ReadBoolean();
        var generateLocally = reader.ReadBoolean();
        var oddStratergy = (KnockoutOddStratergy)reader.ReadByte();

        return new KnockoutGameSettings
        {
            Lives = lives,
            DepreciationFactor = depreciationFactor,
            SafePercentage = safePercentage,
            SafeQuotas = safeQuotas,
            IncludeDine = includeDine,
            GenerateLocally = generateLocally,
            OddStratergy = oddStratergy
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Lives);
        writer.Write(DepreciationFactor);
        writer.Write(SafePercentage);
        writer.Write(SafeQuotas);
        writer.Write(IncludeDine);
        writer.Write(GenerateLocally);
        writer.Write((byte)OddStratergy);
    }
}
