/*
 * Lets the player pick Knockout, Race or Bingo for a new private lobby and request it from the
 * server. The chosen mode is kept in _currentGameMode and marked by making its button
 * non-interactable while the other two stay clickable. Each time the panel is enabled it falls
 * back to Knockout with the form visible. Confirm then swaps to the loading view and sends the
 * request.
 */
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Internal.References;
using Diomedes.Shared.Packets;
using UnityEngine;
using UnityEngine.UI;

namespace Diomedes.Client.UI;

public class UI_HostPrivateMatch : MonoBehaviour {
  [SerializeField]
  private Button _knockoutGame;

  [SerializeField]
  private Button _raceGame;

  [SerializeField]
  private Button _bingoGame;

  [SerializeField]
  private GameObject _content;

  [SerializeField]
  private GameObject _loading;

  private GameModeType _currentGameMode;

  /// <summary>
  /// Hashed once, so SetAnimation avoids a string lookup on each call.
  /// </summary>
  private static readonly int SelectedHash = Animator.StringToHash("Selected");

  private void OnEnable() {
    SetKnockout();
    _content.SetActive(true);
    _loading.SetActive(false);
  }

  public void SetAnimation(Animator animator) {
    animator.SetBool(SelectedHash, true);
  }

  public void Confirm() {
    _content.SetActive(false);
    _loading.SetActive(true);

    // Sends whichever mode was chosen last, which is Knockout if none was picked since the panel
    // was enabled.
    CreatePrivateLobbyPacket packet = new() {
      GameMode = _currentGameMode,
    };
    DiomedesPlugin.NetworkManager.SendPacket(packet);
  }

  public void SetKnockout() {
    _currentGameMode = GameModeType.Knockout;
    _knockoutGame.interactable = false;
    _raceGame.interactable = true;
    _bingoGame.interactable = true;
  }

  public void SetRace() {
    _currentGameMode = GameModeType.Race;
    _knockoutGame.interactable = true;
    _raceGame.interactable = false;
    _bingoGame.interactable = true;
  }
  public void SetBingo() {
    _currentGameMode = GameModeType.Bingo;
    _knockoutGame.interactable = true;
    _raceGame.interactable = true;
    _bingoGame.interactable = false;
  }

  public void Back() {
    MenuManagerRefs.Instance.PlayCancelSFX();
    MenuManagerRefs.Instance.DisableUIPanel(gameObject);
  }

}
