/*
 * Joins a private match by numeric code: Confirm parses the input, sends a join request and starts
 * a three-second timer. The network manager's join and join-fail events are subscribed only while
 * the panel is enabled, and both handlers just cancel that timer. If neither event arrives in
 * time, the timer reports a TIMEOUT failure to the menu manager and tells the server through a
 * timeout packet.
 */
using System.Collections;
using TMPro;
using UnityEngine;

using Diomedes.Shared.Data.Match;
using Diomedes.Client.Match;
using Diomedes.Shared.Internal.References;
using Diomedes.Shared.Packets;
using Diomedes.Shared;
using Dawn.Utils;

namespace Diomedes.Client.UI;

public class UI_JoinPrivateMatch : MonoBehaviour {
  [SerializeField]
  private TMP_InputField _matchCodeInput;

  [SerializeField]
  private GameObject _content;

  [SerializeField]
  private GameObject _loading;

  /// <summary>
  /// Handle of the running timer, or null when none is pending.
  /// </summary>
  private Coroutine _timeout;

  private void OnEnable() {
    _content.SetActive(true);
    _loading.SetActive(false);

    DiomedesPlugin.NetworkManager.OnJoinMatch += OnJoinMatch;
    DiomedesPlugin.NetworkManager.OnMatchJoinFail += OnMatchJoinFail;
  }

  private void OnDisable() {
    DiomedesPlugin.NetworkManager.OnJoinMatch -= OnJoinMatch;
    DiomedesPlugin.NetworkManager.OnMatchJoinFail -= OnMatchJoinFail;
  }


  private void OnMatchJoinFail(LobbyJoinFailReason reason) {
    if(_timeout != null) {
      StopCoroutine(_timeout);
      _timeout = null;
    }
  }

  private void OnJoinMatch(ClientMatch match) {
    if(_timeout != null) {
      StopCoroutine(_timeout);
      _timeout = null;
    }
  }

  public void Confirm() {
    _content.SetActive(false);
    _loading.SetActive(true);

    // int.TryParse accepts "1234" but rejects "abc" or an empty field; a rejected code closes the
    // panel with a notice instead of sending anything.
    if(!int.TryParse(_matchCodeInput.text, out int matchID)) {
      MenuManagerRefs.Instance.DisplayMenuNotification("Not a valid match code!", "Okay", true);
      MenuManagerRefs.Instance.DisableUIPanel(gameObject);
      return;
    }

    RequestMatchJoinPacket clientPacket = new() {
      MatchID = matchID,
    };
    DiomedesPlugin.NetworkManager.SendPacket(clientPacket);
    _timeout = StartCoroutine(JoinTimeout(seconds: 3));
  }

  public void Back() {
    MenuManagerRefs.Instance.PlayCancelSFX();
    MenuManagerRefs.Instance.DisableUIPanel(gameObject);
  }


  /// <summary>
  /// Reaches its body only if OnJoinMatch or OnMatchJoinFail has not stopped it first.
  /// </summary>
  private IEnumerator JoinTimeout(int seconds) {
    yield return new WaitForSeconds(seconds);
    Singleton<DiomedesMenuManager>.Instance?.OnMatchJoinFail(LobbyJoinFailReason.TIMEOUT);

    JoinTimeoutPacket packet = new JoinTimeoutPacket();
    DiomedesPlugin.NetworkManager.SendPacket(packet);
  }
}
