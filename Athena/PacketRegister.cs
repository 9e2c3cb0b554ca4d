namespace Athena;

/// <summary>
/// A set of packet handlers (and disconnect callbacks) that a connection takes in with Register.
/// </summary>
public class PacketRegister
{
    public readonly Dictionary<PacketID, PacketHandlerDelegate> handlers = new();
    public readonly List<Action<INetworkConnection>> disconnectCallbacks = new();

    public PacketRegister RegisterPacket(PacketID id, PacketHandlerDelegate handler)
    {
        handlers.Add(id, handler);
        return this;
    }
}
