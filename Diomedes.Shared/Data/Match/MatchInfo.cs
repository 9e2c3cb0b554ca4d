/*
 * Summarises a match: join code, name, game mode, crews, host GUID, and daily and competitive
 * flags. Reading and writing walk the same fixed order. Each crew is handled by CrewInfo's own
 * methods, which in turn serialize their users and color, so the whole nested structure forms one
 * unbroken byte sequence.
 */
using System.Text;
using Athena;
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

    public static MatchInfo AthenaReadFrom(BinaryReader reader)
    {
        var joinCode = reader.ReadInt32();

        string name;
        {
            var length = reader.ReadInt32();

            // The cap is in UTF-16 bytes, so a name can have at most 127 characters.
            if (length >= 256)
                throw new AthenaSerializationException($"Name has a length of {length} exceeding the max 255");

            name = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        // The game mode travels as one byte, matching the cast in the writer.
        var gameMode = (GameModeType)reader.ReadByte();

        CrewInfo[] crews;
        {
            var length = reader.ReadInt32();

            // The count must be below 256 before the array is allocated. Each crew is then read in
            // turn, and each one consumes its own nested users and color bytes before the next
            // begins.
            if (length >= 256)
                throw new AthenaSerializationException($"Crews has a length of {length} exceeding the max 255");

            crews = new CrewInfo[length];
            for (var i = 0; i < length; i++)
                crews[i] = CrewInfo.AthenaReadFrom(reader);
        }

        // The GUID is rebuilt from the same 16-byte layout that ToByteArray produces in the
        // writer, so it round-trips.
        var hostUUID = new Guid(reader.ReadBytes(16));
        var isDaily = reader.ReadBoolean();
        var isComp = reader.ReadBoolean();

        return new MatchInfo
        {
            JoinCode = joinCode,
            Name = name,
            GameMode = gameMode,
            Crews = crews,
            HostUUID = hostUUID,
            IsDaily = isDaily,
            IsComp = isComp
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(JoinCode);

        var nameBytes = Encoding.Unicode.GetBytes(Name);
        writer.Write(nameBytes.Length);
        writer.Write(nameBytes);

        writer.Write((byte)GameMode);

        // Crews has no default value, so it must be set before writing; a null array throws here.
        writer.Write(Crews.Length);
        foreach (var crew in Crews)
            crew.AthenaWriteTo(writer);

        writer.Write(HostUUID.ToByteArray());
        writer.Write(IsDaily);
        writer.Write(IsComp);
    }
}
