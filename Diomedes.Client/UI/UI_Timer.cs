/*
 * Every frame, shows the time left until the end and fills the slider with the progress from start
 * to end.
 */
using Diomedes.Shared;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Diomedes.Client.UI;

public class UI_Timer : MonoBehaviour {
  [SerializeField]
  private TextMeshProUGUI _text;

  [SerializeField]
  private Slider _slider;

  [SerializeField]
  private string _textFormat = "Ends in: {0}";

  private DateTime _startTime;
  private DateTime _endTime;

  /// <summary>
  /// The times should be UTC, since Update compares them against DateTime.UtcNow.
  /// </summary>
  public void SetTimes(DateTime startTime, DateTime endTime) {
    _startTime = startTime;
    _endTime = endTime;
  }

  private void Update() {
    // Either display is optional and is skipped when not assigned.
    if(_text) {
      _text.text = string.Format(_textFormat, DiomedesHelpers.ToDuration(_endTime - DateTime.UtcNow));
    }

    if(_slider) {
      _slider.value = DiomedesHelpers.GetProgress(_startTime, _endTime, DateTime.UtcNow);
    }
  }
}
