/*
 * Holds an RGB color as three byte channels. It converts to and from "#RRGGBB" text and serializes
 * as three bytes in red, green, blue order.
 */
using System;
using System.Globalization;

namespace Diomedes.Shared.Data;

/*
 * diomedes-color
 */
[Athena.PacketSerializable]
public partial class DColor
{
    public byte Red { get; init; }
    public byte Green { get; init; }
    public byte Blue { get; init; }
    
    public static DColor FromHexCode(string hexCode)
    {
        // Every '#' is removed, then the first six characters are read as hex pairs; for example
        // "#ff8000" gives 255, 128, 0. Fewer than six digits or a non-hex pair throws, and
        // characters past six are ignored.
        string colorString = hexCode.Replace("#", string.Empty);
        string hex1 = colorString[..2];
        string hex2 = colorString.Substring(2, 2);
        string hex3 = colorString.Substring(4, 2);
        
        return new DColor
        {
            Red   = byte.Parse(hex1, NumberStyles.HexNumber),
            Green = byte.Parse(hex2, NumberStyles.HexNumber),
            Blue  = byte.Parse(hex3, NumberStyles.HexNumber)
        };
    }

    public string ToHexCode()
    {
        // X2 writes two uppercase digits per channel, so 255, 128, 0 becomes "#FF8000", which
        // FromHexCode reads back unchanged.
        return $"#{Red:X2}{Green:X2}{Blue:X2}";
    }

    public static DColor AthenaReadFrom(BinaryReader reader)
    {
        var red = reader.ReadByte();
        var green = reader.ReadByte();
        var blue = reader.ReadByte();

        return new DColor
        {
            Red = red,
            Green = green,
            Blue = blue
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Red);
        writer.Write(Green);
        writer.Write(Blue);
    }
}
