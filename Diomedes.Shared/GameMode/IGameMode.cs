namespace Diomedes.Shared.GameMode;

/// <summary>
/// A game mode whose settings are the properties marked with <see cref="GameSettings.GameSettingsRefAttribute"/>.
/// </summary>
public interface IGameMode;
