/*
 * Settings that name their type, describe themselves and write themselves to a binary writer.
 */
namespace Diomedes.Shared.GameMode.GameSettings;

public interface IGameSettings
{
    GameSettingsType SettingsType { get; }

    string Description();

    void AthenaWriteTo(BinaryWriter writer);
}
