/*
 * Switches the main menu between its own panels and the match lobby screen as the network manager
 * reports joining, leaving or failing to join a match. Awake subscribes to these three events and
 * opens the lobby at once if a match is already joined. OnDestroy removes the same handlers. The
 * manager also makes dropdown menus for the match settings screen.
 */
using Dawn.Utils;
using Diomedes.Client.Match;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Internal.References;
using Serilog;
using UnityEngine;

namespace Diomedes.Client.UI;

public class DiomedesMenuManager : Singleton<DiomedesMenuManager> {
  internal static readonly ILogger Logger = DiomedesPlugin.SetupLogging<DiomedesMenuManager>();

  public UI_MatchLobbyScreen lobbyScreen;

  [SerializeField]
  private GameObject _hostPanel;

  [SerializeField]
  private GameObject _joinPanel;

  [SerializeField]
  private UI_DropDown _dropdownPrefab;

  private void Awake() {
    DiomedesPlugin.NetworkManager.OnJoinMatch += OnJoinMatch;
    DiomedesPlugin.NetworkManager.OnLeaveMatch += OnLeaveMatch;
    DiomedesPlugin.NetworkManager.OnMatchJoinFail += OnMatchJoinFail;

    // The join already happened before this menu woke, so open the lobby now instead of waiting
    // for the event.
    if(DiomedesPlugin.CurrentMatch != null) {
      OnJoinMatch(DiomedesPlugin.CurrentMatch);
    }
  }

  private void OnDestroy() {
    // Removes the handlers so the network manager holds no references into this destroyed object.
    DiomedesPlugin.NetworkManager.OnJoinMatch -= OnJoinMatch;
    DiomedesPlugin.NetworkManager.OnLeaveMatch -= OnLeaveMatch;
    DiomedesPlugin.NetworkManager.OnMatchJoinFail -= OnMatchJoinFail;
  }

  public UI_DropDown CreateDropdown() {
    // The menu's parent stays active while the lobby screen is open.
    return Instantiate(_dropdownPrefab, transform.parent);
  }

  private void OnJoinMatch(ClientMatch match) {
    Logger.Information("Joined match #{MatchId}, opening the lobby screen", match.ID);
    // The host and join panels and this menu are closed, then the lobby is shown. The lobby's
    // Setup runs after its panel is enabled.
    MenuManagerRefs.Instance.DisableUIPanel(_hostPanel);
    MenuManagerRefs.Instance.DisableUIPanel(_joinPanel);
    MenuManagerRefs.Instance.DisableUIPanel(gameObject);
    MenuManagerRefs.Instance.EnableUIPanel(lobbyScreen.gameObject);
    lobbyScreen.Setup(match, this);
  }

  private void OnLeaveMatch() {
    // Reverses the join. The host and join panels stay closed.
    MenuManagerRefs.Instance.DisableUIPanel(lobbyScreen.gameObject);
    MenuManagerRefs.Instance.EnableUIPanel(gameObject);
  }

  public void OnMatchJoinFail(LobbyJoinFailReason reason) {
    Logger.Warning("Failed to join a match: {Reason}", reason);
    // Only the join panel is closed. The notification text depends on the reason, with a general
    // message for any other value.
    MenuManagerRefs.Instance.DisableUIPanel(_joinPanel);
    MenuManagerRefs.Instance.DisplayMenuNotification(reason switch {
      LobbyJoinFailReason.NOT_FOUND => "No match has this code!",
      LobbyJoinFailReason.TIMEOUT => "The server did not answer in time, try again?",
      _ => $"Failed to join the match: {reason}",
    }, "[ Okay ]");
  }
}
