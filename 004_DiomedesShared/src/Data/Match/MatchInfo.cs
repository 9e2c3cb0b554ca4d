using System;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Serilog;

namespace Diomedes.Shared.Data.Match;

[Athena.PacketSerializable]
public partial class MatchInfo
{
    public          int         JoinCode { get; init; }
    public          string      Name     { get; init; } = string.Empty;
    public          GameModeType GameMode { get; init; }
    public          CrewInfo[]  Crews    { get; init; }
    public          Guid        HostUUID { get; init; }
    public          bool        IsDaily  { get; init; }
    public          bool        IsComp   { get; init; }
}
