// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data; not served here): the local Steam user and lobby handles.
// There is no Steam client here: SteamClient.SteamId and Name have setters (stand-in only) with which the host sets the user.
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;
        public static implicit operator SteamId(ulong value) => new() { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public static class SteamClient
    {
        public static SteamId SteamId { get; set; }
        public static string Name { get; set; } = "";
    }
}

namespace Steamworks.Data
{
    public struct Lobby(SteamId id)
    {
        public SteamId Id { get; } = id;
    }
}
