/*
 * An int setting edited in a text field, accepted only within the inclusive range.
 */
using System;
using Dawn.Utils;

namespace Diomedes.Client.UI.Settings;

public class IntInputMatchSetting(string name, int value, BoundedRange range) : AcceptableSettingType<int>(name, value) {
  public static IntInputMatchSetting Create(string name, int value, BoundedRange range) => new(name, value, range);

  protected override bool Accepts(int value) => value >= range.Min && value <= range.Max;

  protected override Action CreateControl(UI_MatchSettings settings) {
    var input = settings.CreateInput();
    input.onSubmit.AddListener(text => {
      // Text that does not parse, or for example "12" with range 1 to 10, leaves the value
      // unchanged and puts the last value back in the field.
      if(int.TryParse(text, out var value)) EditValue(value);
      else Refresh();
    });
    return () => input.SetTextWithoutNotify(Value.ToString());
  }
}
