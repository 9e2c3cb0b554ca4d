using Serilog;
using System;

namespace Diomedes.Shared.Packets;

[Athena.PacketSerializable]
public partial class ActiveClientRestriction
{
    public required string LiftedAt { get; init; }

    public ActiveClientRestriction()
    {
    }

    public ActiveClientRestriction(DateTime? dateTime)
    {
        LiftedAt = dateTime?.ToString() ?? string.Empty;
    }

    public bool IsPermanent() => string.IsNullOrEmpty(LiftedAt);

    public DateTime AsDateTime() => DateTime.Parse(LiftedAt);
}

[Athena.PacketSerializable]
public partial class ClientRestrictions
{
    public ActiveClientRestriction? Access { get; set; }
    public ActiveClientRestriction? Text { get; set; }
    public ActiveClientRestriction? Voice { get; set; }
    public ActiveClientRestriction? Competitive { get; set; }

    public static ClientRestrictions Clean => new ClientRestrictions();

    public void DebugLog(ILogger logger)
    {
        logger.Information("Access Restricted? {Value}", Access is not null);
        logger.Information("Text Chat Restricted? {Value}", Text is not null);
        logger.Information("Voice Chat Restricted? {Value}", Voice is not null);
        logger.Information("Competitive Restricted? {Value}", Competitive is not null);
    }

    public bool IsClean()
        => Access is null && Text is null && Voice is null && Competitive is null;
}
