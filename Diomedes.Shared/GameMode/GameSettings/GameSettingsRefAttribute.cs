/*
 * Tags a game-mode property as holding the settings of one GameSettingsType. The DiomedesHelpers
 * methods find properties by this tag to list their settings types or replace their values.
 */
using System;

namespace Diomedes.Shared.GameMode.GameSettings
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GameSettingsRefAttribute : Attribute
    {
        private GameSettingsType _settingsType;

        public GameSettingsRefAttribute(GameSettingsType settingsType)
        {
            _settingsType = settingsType;
        }
        
        public GameSettingsType SettingsType => _settingsType;
    }
}
