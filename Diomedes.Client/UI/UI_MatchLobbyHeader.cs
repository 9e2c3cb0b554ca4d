/*
 * Runs the lobby's top bar. Setup binds it to a match and sets the host-only controls right away
 * and again on every host change, while the public methods copy the match ID to the clipboard,
 * start the game, or leave the match.
 */
using Diomedes.Client.Match;
using Diomedes.Shared;
using Diomedes.Shared.Internal.References;
using Serilog;
using UnityEngine;

namespace Diomedes.Client.UI;

public class UI_MatchLobbyHeader : MonoBehaviour {
  [SerializeField]
  private GameObject _startGameButton;

  [SerializeField]
  private GameObject _settingsButton;

  [SerializeField]
  private GameObject _settingsUI;

  private ClientMatch _match;
  private ILogger _logger;
  private DiomedesMenuManager _menuManager;

  internal void Setup(ILogger logger, ClientMatch match, DiomedesMenuManager menuManager) {
    _match = match;
    _logger = logger;
    _menuManager = menuManager;

    CheckIsHost();
    _match.OnNewHost += CheckIsHost;
  }

  private void OnDestroy() {
    _match.OnNewHost -= CheckIsHost;
  }

  private void CheckIsHost() {
    _startGameButton.SetActive(_match.IsHost);
    // Start shows for any host, but settings show only for the host and never in a daily match.
    _settingsButton.SetActive(_match.IsHost && !_match.IsDaily);
  }

  public void CopyCode() {
    GUIUtility.systemCopyBuffer = _match.ID.ToString();
  }

  public void StartGame() {
    if(!_match.IsHost) {
      _logger.Warning("How did client click start game button but is not the host?");
      return;
    }

    var packet = new StartGamePacket();
    DiomedesPlugin.NetworkManager.SendPacket(packet);
  }

  /// <summary>
  /// Sends the leave request first, then hides the lobby and settings panels and returns to the
  /// menu manager's own panel.
  /// </summary>
  public void LeaveMatch() {
    DiomedesPlugin.NetworkManager.LeaveMatch(false);

    MenuManagerRefs.Instance.DisableUIPanel(_menuManager.lobbyScreen.gameObject);
    MenuManagerRefs.Instance.DisableUIPanel(_settingsUI);
    MenuManagerRefs.Instance.EnableUIPanel(_menuManager.gameObject);
  }

}
