using System;

namespace Diomedes.Shared.GameMode.Bingo;

[Athena.PacketSerializable]
public partial class BingoBoard
{
    public string[] Namespaces { get; init; } = Array.Empty<string>();
    public BingoSquare[,] Squares { get; init; }
}
