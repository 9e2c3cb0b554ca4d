namespace Athena;

public abstract class AthenaPacket
{
    public abstract void Send(INetworkConnection conn);
}

public delegate Task PacketHandlerDelegate(BinaryReader reader, INetworkConnection conn);

public interface INetworkConnection
{
    byte[] RentBuffer();
    void SendBuffer(byte[] buffer, int size);
    void Register(PacketRegister register);
    void Unregister(PacketRegister register);
}

/// <summary>
/// Marks a class that routes packets to its handlers through a <see cref="PacketRegister"/>.
/// </summary>
public interface IPacketHandler;

/// <summary>
/// Marks a method that handles one packet type.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class AthenaPacketHandlerAttribute : Attribute;

/// <summary>
/// Marks a class whose AthenaReadFrom/AthenaWriteTo carry it inside packets.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public sealed class PacketSerializableAttribute : Attribute;

public class AthenaSerializationException(string message) : Exception(message);

public readonly record struct QueuedPacket(byte[] Buffer, int Size);

public interface IUnknownPacketLogger
{
    void Log(PacketID ID);
}

public sealed class NoOpUnknownPacketLogger : IUnknownPacketLogger
{
    public static readonly NoOpUnknownPacketLogger Instance = new();

    public void Log(PacketID ID) { }
}
