/*
 * Displays one player's name, tagged with host and captain markers and tinted with their crew
 * color, and redraws it on host, crew or captain changes. A click on the icon is passed on to
 * OnPlayerIconClick subscribers.
 */
using Diomedes.Client.Match;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared.Data.User;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Diomedes.Client.UI;

public class UI_PlayerNameplate : MonoBehaviour {
  [SerializeField]
  private RawImage _rawImage;
  [SerializeField]
  private TextMeshProUGUI _usernameText;

  private UserInfo _info;
  private ClientMatch _match;

  /// <summary>
  /// Starts with an empty handler so it can be invoked without a null check.
  /// </summary>
  public event Action OnPlayerIconClick =
    delegate {
      //do nothing
    };

  internal void Setup(ClientMatch match, UserInfo userInfo) {
    _match = match;
    _info = userInfo;

    UpdateUsername();

    match.OnNewHost += UpdateUsername;
    match.OnPlayerMovedCrew += UpdateUsername;
    match.OnNewCaptain += UpdateUsername;
  }

  private void OnDestroy() {
    // Setup never ran, so nothing was subscribed.
    if(_match == null) {
      return;
    }

    _match.OnNewHost -= UpdateUsername;
    _match.OnPlayerMovedCrew -= UpdateUsername;
    _match.OnNewCaptain -= UpdateUsername;
  }

  private void UpdateUsername() {
    var crewInfo = _match.GetCrewFor(_info.UUID);

    DiomedesMenuManager.Logger.Debug("color: {CrewColor}", crewInfo.Color.ToUnityColor());

    // Rebuilt from the bare username each time so tags never stack; a host who is also captain
    // reads "<name> [HOST] [CAPTAIN]".
    _usernameText.text = _info.Username;
    _rawImage.color = crewInfo.Color.ToUnityColor();
    if(_match.HostUUID == _info.UUID) {
      _usernameText.text += " [HOST]";
    }

    if(crewInfo.CaptainUUID == _info.UUID) {
      _usernameText.text += " [CAPTAIN]";
    }
  }

  public void PlayerIconClick() {
    OnPlayerIconClick();
  }
}
