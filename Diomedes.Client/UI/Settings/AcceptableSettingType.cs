using System;

namespace Diomedes.Client.UI.Settings;

/// <summary>
/// A match setting holding a value of type <typeparamref name="T"/>, shown on the match settings screen.
/// </summary>
public abstract class AcceptableSettingType<T>(string name, T value) {
  /// <summary>
  /// No-op defaults let EditValue run before Bind without a null delegate.
  /// </summary>
  private Action<T> _onChange = _ => { };
  private Action _refresh = () => { };

  public string Name { get; } = name;
  public T Value { get; private set; } = value;

  /// <summary>
  /// Sets the value, shows it and calls the change callback; a value the setting does not accept is refused (the shown value stays).
  /// </summary>
  public void EditValue(T value) {
    // A refused value still refreshes, so the control drops the rejected text and shows the kept
    // value again.
    if(!Accepts(value)) {
      _refresh();
      return;
    }
    Value = value;
    // The control is updated before the change callback runs.
    _refresh();
    _onChange(Value);
  }

  protected virtual bool Accepts(T value) => true;

  protected void Refresh() => _refresh();

  /// <summary>
  /// Binding shows the current value once but does not call onChange for it.
  /// </summary>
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
