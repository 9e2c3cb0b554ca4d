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
}
