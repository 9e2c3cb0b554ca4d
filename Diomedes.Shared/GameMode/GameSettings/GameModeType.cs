/*
 * The three game modes as byte values.
 */
namespace Diomedes.Shared.GameMode.GameSettings;

public enum GameModeType : byte
{
    Knockout,
    Race,
    Bingo
}
