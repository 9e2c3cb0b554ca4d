using Athena;
using System;

namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class ServerInfo
{

    /*
     * Version for the networking protocol (not the client version)
     */
    public string Version { get; init; } = "0.9.1";
    public string DiscordClientID { get; init; } = string.Empty;
}
