/*
 * A text setting that accepts any submitted string. Its refresh writes the value back without
 * firing the field's listeners.
 */
using System;

namespace Diomedes.Client.UI.Settings;

public class StringInputMatchSetting(string name, string value) : AcceptableSettingType<string>(name, value) {
  public static StringInputMatchSetting Create(string name, string value) => new(name, value);

  protected override Action CreateControl(UI_MatchSettings settings) {
    var input = settings.CreateInput();
    input.onSubmit.AddListener(EditValue);
    return () => input.SetTextWithoutNotify(Value);
  }
}
