/*
 * One bingo cell, made of a key string returned by ToString and a one-byte index into its board's
 * namespace list. It is written as the length-prefixed UTF-16 key followed by that byte.
 */
using System.Text;
using Athena;
using System.Linq;

namespace Diomedes.Shared.GameMode.Bingo;

[Athena.PacketSerializable]
public partial class BingoSquare
{
    public string Key { get; init; } = string.Empty;
    /*
     * Namespace ID is just the index of the namespace in the <Namespaces> array from BingoBoard
     */
    public byte NamespaceID { get; init; }

    public override string ToString() => Key;

    public static BingoSquare AthenaReadFrom(BinaryReader reader)
    {
        string key;
        {
            var length = reader.ReadInt32();

            // The limit is 255 UTF-16 bytes, so a key can have at most 127 characters.
            if (length >= 256)
                throw new AthenaSerializationException($"Key has a length of {length} exceeding the max 255");

            key = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        // As a byte, the index can address at most 256 namespaces, and BingoBoard caps its list at
        // 255.
        var namespaceID = reader.ReadByte();

        return new BingoSquare
        {
            Key = key,
            NamespaceID = namespaceID
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        var keyBytes = Encoding.Unicode.GetBytes(Key);
        writer.Write(keyBytes.Length);
        writer.Write(keyBytes);

        writer.Write(NamespaceID);
    }
}
