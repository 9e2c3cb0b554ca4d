/*
 * Writes the plugin version, prefixed with v, into the text at Awake.
 */
using TMPro;
using UnityEngine;

namespace Diomedes.Client.UI;

public class UI_VersionNumber : MonoBehaviour {
  [SerializeField]
  private TMP_Text _versionText;

  private void Awake() {
    _versionText.text = $"v{PluginInfo.PluginVersion}";
  }
}
