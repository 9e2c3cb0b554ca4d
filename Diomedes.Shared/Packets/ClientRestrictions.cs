/*
 * A client can be restricted in four areas: access, text chat, voice chat and competitive play.
 * Each is either null, meaning no restriction, or an ActiveClientRestriction holding its lift time
 * as text, where an empty string means permanent. Each area is written as a presence bool and
 * then, if present, its length-prefixed UTF-16 string, always in the order Access, Text, Voice,
 * Competitive, and the reader consumes them in that same order.
 */
using Athena;
using Serilog;
using System;
using System.Text;

namespace Diomedes.Shared.Packets;

[Athena.PacketSerializable]
public partial class ActiveClientRestriction
{
    public required string LiftedAt { get; init; }

    /// <summary>
    /// AthenaReadFrom uses this constructor, and its object initializer supplies the required
    /// LiftedAt.
    /// </summary>
    public ActiveClientRestriction()
    {
    }

    public ActiveClientRestriction(DateTime? dateTime)
    {
        // A null time becomes an empty string, which IsPermanent treats as permanent. Any other
        // time is formatted with the current culture, so AsDateTime's parse expects that same
        // culture.
        LiftedAt = dateTime?.ToString() ?? string.Empty;
    }

    public bool IsPermanent() => string.IsNullOrEmpty(LiftedAt);

    /// <summary>
    /// A permanent restriction holds an empty string, which DateTime.Parse rejects, so IsPermanent
    /// must be checked first.
    /// </summary>
    public DateTime AsDateTime() => DateTime.Parse(LiftedAt);

    public static ActiveClientRestriction AthenaReadFrom(BinaryReader reader)
    {
        string liftedAt;
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"LiftedAt has a length of {length} exceeding the max 255");

            liftedAt = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        return new ActiveClientRestriction
        {
            LiftedAt = liftedAt
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        var liftedAtBytes = Encoding.Unicode.GetBytes(LiftedAt);
        writer.Write(liftedAtBytes.Length);
        writer.Write(liftedAtBytes);
    }
}

[Athena.PacketSerializable]
public partial class ClientRestrictions
{
    public ActiveClientRestriction? Access { get; set; }
    public ActiveClientRestriction? Text { get; set; }
    public ActiveClientRestriction? Voice { get; set; }
    public ActiveClientRestriction? Competitive { get; set; }

    /// <summary>
    /// Each access builds a new instance with all four areas null.
    /// </summary>
    public static ClientRestrictions Clean => new ClientRestrictions();

    public void DebugLog(ILogger logger)
    {
        logger.Information("Access Restricted? {Value}", Access is not null);
        logger.Information("Text Chat Restricted? {Value}", Text is not null);
        logger.Information("Voice Chat Restricted? {Value}", Voice is not null);
        logger.Information("Competitive Restricted? {Value}", Competitive is not null);
    }

    /// <summary>
    /// This is true only when all four areas are null.
    /// </summary>
    public bool IsClean()
        => Access is null && Text is null && Voice is null && Competitive is null;

    public static ClientRestrictions AthenaReadFrom(BinaryReader reader)
    {
        return new ClientRestrictions
        {
            Access = ReadRestriction(reader),
            Text = ReadRestriction(reader),
            Voice = ReadRestriction(reader),
            Competitive = ReadRestriction(reader)
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        WriteRestriction(writer, Access);
        WriteRestriction(writer, Text);
        WriteRestriction(writer, Voice);
        WriteRestriction(writer, Competitive);
    }

    /// <summary>
    /// A false flag means absent and reads nothing more; a true flag reads one restriction.
    /// </summary>
    private static ActiveClientRestriction? ReadRestriction(BinaryReader reader)
        => reader.ReadBoolean() ? ActiveClientRestriction.AthenaReadFrom(reader) : null;

    private static void WriteRestriction(BinaryWriter writer, ActiveClientRestriction? restriction)
    {
        writer.Write(restriction is not null);
        restriction?.AthenaWriteTo(writer);
    }
}
