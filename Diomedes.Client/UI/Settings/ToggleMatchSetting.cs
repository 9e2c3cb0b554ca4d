/*
 * A bool setting whose button flips the value on each click and shows [ On ] or [ Off ].
 */
using System;

namespace Diomedes.Client.UI.Settings;

public class ToggleMatchSetting(string name, bool value) : AcceptableSettingType<bool>(name, value) {
  public static ToggleMatchSetting Create(string name, bool value) => new(name, value);

  protected override Action CreateControl(UI_MatchSettings settings) {
    var text = settings.CreateButton(() => EditValue(!Value));
    return () => text.text = Value ? "[ On ]" : "[ Off ]";
  }
}
