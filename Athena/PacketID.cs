using System.IO;

namespace Athena;

/// <summary>
/// Identifies a packet type on the wire; written as its 2 bytes in front of every packet.
/// </summary>
public readonly record struct PacketID(ushort ID)
{
    public static implicit operator ushort(PacketID id) => id.ID;

    public override string ToString() => ID.ToString();
}

public static class PacketIDExtensions
{
    public static PacketID ReadPacketID(this BinaryReader reader) => new(reader.ReadUInt16());
}
