/*
 * Switches menus: plays the confirm sound, shows the DiomedesMenuManager panel and hides the menu
 * buttons, the version number text and this portal.
 */
using Diomedes.Shared.Internal.References;
using UnityEngine;
using Dawn.Utils;

namespace Diomedes.Client.UI;

public class UI_MenuPortal : MonoBehaviour {

  public void BackToDiomedes() {
    MenuManagerRefs.Instance.PlayConfirmSFX();
    MenuManagerRefs.Instance.EnableUIPanel(Singleton<DiomedesMenuManager>.Instance.gameObject);
    MenuManagerRefs.Instance.DisableUIPanel(MenuManagerRefs.Instance.menuButtons);
    MenuManagerRefs.Instance.DisableUIPanel(MenuManagerRefs.Instance.versionNumberText.gameObject);
    MenuManagerRefs.Instance.DisableUIPanel(gameObject);
  }

}
