// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data; not served here): the local Steam user and lobby handles.
// There is no Steam client here: SteamClient.SteamId and Name have setters (stand-in only) with which the host sets the user.
namespace Steamworks
{
    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;
        public static implicit operator SteamId(ulong value) => new() { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;
        public bool IsValid => Value != 0;
        public bool Equals(SteamId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SteamId s && Equals(s);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public static class SteamClient
    {
        public static SteamId SteamId { get; set; }
        public static string Name { get; set; } = "";
        public static bool IsValid => SteamId.Value != 0;
    }
}

namespace Steamworks.Data
{
    public struct Lobby : IEquatable<Lobby>
    {
        public Lobby(SteamId id) => Id = id;
        public SteamId Id { get; internal set; }
        public bool Equals(Lobby other) => Id.Value == other.Id.Value;
        public override bool Equals(object obj) => obj is Lobby l && Equals(l);
        public override int GetHashCode() => Id.GetHashCode();
    }
}
