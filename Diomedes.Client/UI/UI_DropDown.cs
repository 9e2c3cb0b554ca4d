/*
 * Builds a throwaway popup menu: callers chain AddButton once per option, then call Finish. The
 * popup destroys itself when an option runs, when the pointer leaves it, or when a left click
 * lands outside all UI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Diomedes.Client.UI;

public class UI_DropDown : MonoBehaviour, IPointerExitHandler {
  [SerializeField]
  private Button _buttonPrefab;

  [SerializeField]
  private string _buttonTextFormat = "[ {0} ]";

  private void Update() {
    if(Mouse.current.leftButton.wasPressedThisFrame && !EventSystem.current.IsPointerOverGameObject()) {
      DiomedesMenuManager.Logger.Debug("Mouse click outside dropdown, destroying!");
      Destroy(gameObject);
    }
  }

  /// <summary>
  /// Returns this so calls can be chained. With the default format, "Kick" shows as "[ Kick ]", and
  /// the callback runs before the popup is destroyed.
  /// </summary>
  public UI_DropDown AddButton(string text, Action callback) {
    var newButton = Instantiate(_buttonPrefab, transform);
    newButton.onClick.AddListener(() => {
      DiomedesMenuManager.Logger.Debug("clicked: '{text}' on the dropdown!", text);
      callback();
      Destroy(gameObject);
    });

    TextMeshProUGUI buttonText = newButton.GetComponentInChildren<TextMeshProUGUI>();
    buttonText.text = string.Format(_buttonTextFormat, text);
    return this;
  }

  public void Finish() {
    // With exactly one child under the transform, the popup is destroyed instead of shown.
    if(transform.childCount == 1) {
      Destroy(gameObject);
    }
  }

  public void OnPointerExit(PointerEventData eventData) {
    Destroy(gameObject);
  }
}
