/*
 * A float setting edited in a text field, accepted only within the inclusive range.
 */
using System;
using System.Globalization;
using Dawn.Utils;

namespace Diomedes.Client.UI.Settings;

public class FloatInputMatchSetting(string name, float value, BoundedRange range) : AcceptableSettingType<float>(name, value) {
  public static FloatInputMatchSetting Create(string name, float value, BoundedRange range) => new(name, value, range);

  protected override bool Accepts(float value) => value >= range.Min && value <= range.Max;

  protected override Action CreateControl(UI_MatchSettings settings) {
    var input = settings.CreateInput();
    input.onSubmit.AddListener(text => {
      // Invariant culture makes "1.5" parse the same in any locale. Unparsable text, or for
      // example "3" with range 0 to 2, leaves the value unchanged and restores the field's text.
      if(float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) EditValue(value);
      else Refresh();
    });
    // SetTextWithoutNotify updates the field without firing its listeners.
    return () => input.SetTextWithoutNotify(Value.ToString(CultureInfo.InvariantCulture));
  }
}
