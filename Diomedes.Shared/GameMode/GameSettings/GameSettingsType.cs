namespace Diomedes.Shared.GameMode.GameSettings;

/// <summary>
/// One value per settings class, sent as a byte in <see cref="NewGameSettingsPacket"/>.
/// </summary>
public enum GameSettingsType : byte
{
    /// <summary>
    /// Declaration order fixes each wire value: Main is 0 and Bingo is 6.
    /// </summary>
    Main,
    Company,
    Chat,
    Race,
    Knockout,
    ScrapClear,
    Bingo
}
