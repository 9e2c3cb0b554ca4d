/*
 * Shows a match's name and a summary line, and refreshes both when players join or leave, when the
 * match is renamed, or when the game mode gets new settings. Setup must run before destruction,
 * since OnDestroy unsubscribes through _match.
 */
using System.Collections.Generic;
using System.Linq;
using Diomedes.Client.Match;
using Diomedes.Shared.Data.User;
using Serilog;
using TMPro;
using UnityEngine;

namespace Diomedes.Client.UI;

public class UI_MatchInfo : MonoBehaviour {
  [SerializeField]
  private TextMeshProUGUI _matchNameText;

  [SerializeField]
  private TextMeshProUGUI _matchInfoText;

  private ClientMatch _match;
  private ILogger _logger;

  internal void Setup(ILogger logger, ClientMatch match) {
    _logger = logger;
    _match = match;

    _matchNameText.text = match.Name;
    UpdateMatchInfoText();
    match.OnPlayerJoined += UpdateOnPlayerEvent;
    match.OnPlayerLeft += UpdateOnPlayerEvent;
    match.OnMatchRenamed += UpdateMatchInfoText;

    match.GameMode.OnNewSettings += UpdateMatchInfoText;
  }

  private void OnDestroy() {
    _match.OnPlayerJoined -= UpdateOnPlayerEvent;
    _match.OnPlayerLeft -= UpdateOnPlayerEvent;
    _match.OnMatchRenamed -= UpdateMatchInfoText;

    _match.GameMode.OnNewSettings -= UpdateMatchInfoText;
  }

  /// <summary>
  /// Adapts to the player events' UserInfo signature; the user passed in is not used.
  /// </summary>
  private void UpdateOnPlayerEvent(UserInfo _) {
    UpdateMatchInfoText();
  }

  private void UpdateMatchInfoText() {
    _logger.Debug("Updating match info text");

    // Unity's object check skips the summary when the text object is missing or destroyed.
    if(_matchInfoText) {
      // A daily match with three players reads "<mode name> | 3 Players | Daily".
      List<string> displayItems = [
        _match.GameMode.Name,
        $"{_match.AllPlayers().Count()} Players",
      ];

      if(_match.IsDaily) {
        displayItems.Add("Daily");
      }

      _matchInfoText.text = string.Join(" | ", displayItems);
    }

    _matchNameText.text = _match.Name;
  }
}
