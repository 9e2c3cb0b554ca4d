/*
 * A bingo board holds a list of namespace strings and a 2-D grid of squares whose NamespaceID
 * indexes that list. Writing sends the namespace count and each length-prefixed UTF-16 string,
 * then both grid dimensions and every square with the first index outer. The reader rebuilds the
 * grid in that same order.
 */
using System.Text;
using Athena;
using System;

namespace Diomedes.Shared.GameMode.Bingo;

[Athena.PacketSerializable]
public partial class BingoBoard
{
    public string[] Namespaces { get; init; } = Array.Empty<string>();
    /// <summary>
    /// This has no default, so it must be set before writing; GetLength on null throws.
    /// </summary>
    public BingoSquare[,] Squares { get; init; }

    public static BingoBoard AthenaReadFrom(BinaryReader reader)
    {
        string[] namespaces;
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"Namespaces has a length of {length} exceeding the max 255");

            namespaces = new string[length];
            for (var i = 0; i < length; i++)
            {
                var length0 = reader.ReadInt32();

                // Each namespace string has its own cap of 255 UTF-16 bytes, separate from the cap
                // on the list's length.
                if (length0 >= 256)
                    throw new AthenaSerializationException($"element of Namespaces has a length of {length0} exceeding the max 255");

                namespaces[i] = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length0)));
            }
        }

        BingoSquare[,] squares;
        {
            var length0 = reader.ReadInt32();
            var length1 = reader.ReadInt32();

            // Each dimension must be below 256; for example a 5x5 board is sent as 5, 5, then 25
            // squares.
            if (length0 >= 256 || length1 >= 256)
                throw new AthenaSerializationException($"Squares has a size of {length0}x{length1} exceeding the max 255");

            squares = new BingoSquare[length0, length1];
            // The x-outer, y-inner order must match the writer, or squares land in the wrong
            // cells.
            for (var x = 0; x < length0; x++)
                for (var y = 0; y < length1; y++)
                    squares[x, y] = BingoSquare.AthenaReadFrom(reader);
        }

        return new BingoBoard
        {
            Namespaces = namespaces,
            Squares = squares
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Namespaces.Length);
        foreach (var element in Namespaces)
        {
            var elementBytes = Encoding.Unicode.GetBytes(element);
            writer.Write(elementBytes.Length);
            writer.Write(elementBytes);
        }

        writer.Write(Squares.GetLength(0));
        writer.Write(Squares.GetLength(1));
        for (var x = 0; x < Squares.GetLength(0); x++)
            for (var y = 0; y < Squares.GetLength(1); y++)
                Squares[x, y].AthenaWriteTo(writer);
    }
}
