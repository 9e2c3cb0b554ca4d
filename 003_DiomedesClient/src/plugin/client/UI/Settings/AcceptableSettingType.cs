using System;

namespace Diomedes.Client.UI.Settings;

/// <summary>
/// A match setting holding a value of type <typeparamref name="T"/>, shown on the match settings screen.
/// </summary>
public abstract class AcceptableSettingType<T>(string name, T value) {
  private Action<T> _onChange = _ => { };
  private Action _refresh = () => { };

  public string Name { get; } = name;
  public T Value { get; private set; } = value;

  /// <summary>
  /// Sets the value (kept within what the setting accepts), shows it and calls the change callback.
  /// </summary>
  public void EditValue(T value) {
    Value = Constrain(value);
    _refresh();
    _onChange(Value);
  }

  protected virtual T Constrain(T value) => value;

  protected void Refresh() => _refresh();

  internal void Bind(UI_MatchSettings settings, Action<T> onChange) {
    _onChange = onChange;
    _refresh = CreateControl(settings);
    _refresh();
  }

  /// <summary>
  /// Creates the control that edits this setting; returns what shows the current value on it.
  /// </summary>
  protected abstract Action CreateControl(UI_MatchSettings settings);
}
