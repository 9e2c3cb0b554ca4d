/*
 * Stores a date and time as separate fields, with the year as an int and the rest as bytes. It
 * converts to and from DateTime and from text.
 */
using System;

namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class SerializableDateTime
{
    public int  Year   { get; init; }
    public byte Month  { get; init; }
    public byte Day    { get; init; }
    public byte Hour   { get; init; }
    public byte Minute { get; init; }
    public byte Second { get; init; }

    /// <summary>
    /// Parts below whole seconds and the DateTime's Kind are dropped, so ToDateTime returns an
    /// Unspecified time cut to the second.
    /// </summary>
    public static SerializableDateTime FromDateTime(DateTime dateTime)
    {
        return new SerializableDateTime()
        {
            Year   = dateTime.Year,
            Month  = (byte)dateTime.Month,
            Day    = (byte)dateTime.Day,
            Hour   = (byte)dateTime.Hour,
            Minute = (byte)dateTime.Minute,
            Second = (byte)dateTime.Second,
        };
    }

    public static SerializableDateTime Parse(string input)
    {
        // DateTime.Parse follows the current culture, and text it cannot parse throws
        // FormatException.
        return FromDateTime(DateTime.Parse(input));
    }

    public DateTime ToDateTime()
    {
        return new DateTime(Year, Month, Day, Hour, Minute, Second);
    }
}
