/*
 * Builds the match settings screen. Setup clears the content and the registry, then lets the
 * match's game mode add its settings through CreateNewSetting. Each setting is listed under a
 * category heading made on first use, and binding it creates its control through CreateInput or
 * CreateButton. Settings are kept by category and name, so TryGetSetting can find them later.
 */
using System;
using System.Collections.Generic;
using Dawn.Utils;
using Diomedes.Client.Match;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Diomedes.Client.UI.Settings;

public class UI_MatchSettings : MonoBehaviour {
  [SerializeField]
  private Transform _content;

  [SerializeField]
  private TextMeshProUGUI _categoryPrefab;

  [SerializeField]
  private TextMeshProUGUI _namePrefab;

  [SerializeField]
  private TMP_InputField _inputPrefab;

  [SerializeField]
  private Button _buttonPrefab;

  /// <summary>
  /// Maps category to setting name to setting. Values are object because settings differ in T.
  /// </summary>
  private readonly Dictionary<string, Dictionary<string, object>> _settings = new();

  internal void Setup(ClientMatch match) {
    _content.KillAllChildren();
    _settings.Clear();
    match.GameMode.InitSettings(this);
  }

  public void CreateNewSetting<T>(string category, AcceptableSettingType<T> setting, Action<T> onChange) {
    if(!_settings.TryGetValue(category, out var categorySettings)) {
      // A category's heading appears once, when its first setting is added. Controls stack in call
      // order, so later categories follow earlier ones.
      _settings[category] = categorySettings = new Dictionary<string, object>();
      Instantiate(_categoryPrefab, _content).text = category;
    }

    // A repeated name in a category replaces the stored entry, but the earlier controls stay on
    // screen.
    categorySettings[setting.Name] = setting;
    Instantiate(_namePrefab, _content).text = setting.Name;
    // Bound after the name label, so the control appears below its name.
    setting.Bind(this, onChange);
  }

  public bool TryGetSetting<T>(string category, string name, out AcceptableSettingType<T> setting) {
    setting = null;
    if(_settings.TryGetValue(category, out var categorySettings) && categorySettings.TryGetValue(name, out var found)) {
      // The cast yields null when T differs, so asking for a ToggleMatchSetting with T as int
      // returns false.
      setting = found as AcceptableSettingType<T>;
    }
    return setting != null;
  }

  internal TMP_InputField CreateInput() => Instantiate(_inputPrefab, _content);

  // Returns the text of the new button.
  internal TextMeshProUGUI CreateButton(Action onClick) {
    var button = Instantiate(_buttonPrefab, _content);
    button.onClick.AddListener(() => onClick());
    return button.GetComponentInChildren<TextMeshProUGUI>(true);
  }
}
