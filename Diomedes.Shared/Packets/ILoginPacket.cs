namespace Diomedes.Shared.Packets;

/// <summary>
/// Marks the packets a client logs in with.
/// </summary>
public interface ILoginPacket;
