/*
 * An int setting holding the index of the chosen option. Its button opens a dropdown with one
 * entry per option, and picking an entry edits the value to that entry's index.
 */
using System;
using Dawn.Utils;

namespace Diomedes.Client.UI.Settings;

public class DropdownMatchSetting(string name, string[] options) : AcceptableSettingType<int>(name, 0) {
  public static DropdownMatchSetting Create(string name, string[] options) => new(name, options);

  /// <summary>
  /// Only valid indices are accepted. The value starts at 0, so the label needs at least one
  /// option.
  /// </summary>
  protected override bool Accepts(int value) => value >= 0 && value < options.Length;

  protected override Action CreateControl(UI_MatchSettings settings) {
    var text = settings.CreateButton(() => {
      var menu = Singleton<DiomedesMenuManager>.Instance.CreateDropdown();
      for(var i = 0; i < options.Length; i++) {
        // Copied so each button's lambda keeps its own index, not the loop variable.
        var index = i;
        menu.AddButton(options[index], () => EditValue(index));
      }
      menu.Finish();
    });
    return () => text.text = $"[ {options[Value]} ]";
  }
}
