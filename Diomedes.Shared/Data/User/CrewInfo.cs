/*
 * A crew has a one-byte ID, a name, a member list, the captain's GUID and a color, defaulting to
 * "A crew", no users and white. It is written as the ID, the length-prefixed UTF-16 name, the user
 * count followed by each UserInfo, 16 GUID bytes, then three color bytes. The reader walks the
 * same order, handing nested parts to UserInfo and DColor.
 */
using System.Text;
using Athena;
using System;

namespace Diomedes.Shared.Data.User;

[Athena.PacketSerializable]
public partial class CrewInfo
{
    public byte     ID      { get; init; }
    public string   Name    { get; set; } = "A crew";
    public UserInfo[] Users { get; set; } = Array.Empty<UserInfo>();
    public Guid     CaptainUUID { get; set; }
    /// <summary>
    /// Each new crew parses its own white color, 255 in all three channels.
    /// </summary>
    public DColor   Color   { get; set; } = DColor.FromHexCode("#ffffff");
    
    /// <summary>
    /// Shows the name and captain GUID but not the members.
    /// </summary>
    public override string ToString()
        => $"{Name} (captain: {CaptainUUID})";

    public static CrewInfo AthenaReadFrom(BinaryReader reader)
    {
        var id = reader.ReadByte();

        string name;
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"Name has a length of {length} exceeding the max 255");

            name = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        UserInfo[] users;
        {
            var length = reader.ReadInt32();

            // The count must be below 256, so at most 255 users are read, each consuming its own
            // variable-length record before the next starts.
            if (length >= 256)
                throw new AthenaSerializationException($"Users has a length of {length} exceeding the max 255");

            users = new UserInfo[length];
            for (var i = 0; i < length; i++)
                users[i] = UserInfo.AthenaReadFrom(reader);
        }

        // These are the 16 bytes written by ToByteArray, rebuilt with the matching constructor.
        var captainUUID = new Guid(reader.ReadBytes(16));
        var color = DColor.AthenaReadFrom(reader);

        return new CrewInfo
        {
            ID = id,
            Name = name,
            Users = users,
            CaptainUUID = captainUUID,
            Color = color
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(ID);

        var nameBytes = Encoding.Unicode.GetBytes(Name);
        writer.Write(nameBytes.Length);
        writer.Write(nameBytes);

        writer.Write(Users.Length);
        foreach (var user in Users)
            user.AthenaWriteTo(writer);

        writer.Write(CaptainUUID.ToByteArray());
        Color.AthenaWriteTo(writer);
    }
}
