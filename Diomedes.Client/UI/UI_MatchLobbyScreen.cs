/*
 * Wires the lobby screen's header, player list, info, settings and chat box to one match, and they
 * share a single class logger. Chat sent from the box is wrapped in a ChatRequestPacket. Incoming
 * chat from the match and crew channels is tracked only after any earlier tracking has been
 * cleared.
 */
using System.Linq;
using Diomedes.Client.Match;
using Diomedes.Client.UI.Settings;
using Diomedes.Shared;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.Packets;
using Serilog;
using UnityEngine;

namespace Diomedes.Client.UI;

public class UI_MatchLobbyScreen : MonoBehaviour {
  [SerializeField]
  private UI_MatchLobbyHeader _header;

  [SerializeField]
  private UI_MatchPlayerList _playerList;

  [SerializeField]
  private UI_MatchInfo _matchInfo;

  [SerializeField]
  private UI_ChatBox _chatBox;

  [SerializeField]
  private UI_MatchSettings _matchSettings;

  private static readonly ILogger _logger = DiomedesPlugin.SetupLogging<UI_MatchLobbyScreen>();

  internal void Setup(ClientMatch match, DiomedesMenuManager menuManager) {
    _header.Setup(_logger, match, menuManager);
    _playerList.Setup(match);
    _matchInfo.Setup(_logger, match);
    _matchSettings.Setup(match);


    _chatBox.OnSendChat += OnSendChat;
    // Colors a sender by their crew; First throws if no current player has that username.
    _chatBox.MsgSenderToHexColor = sender => {
      // Find the user to get the crew from
      var user = match.AllPlayers().First(it => it.Username == sender);
      var crew = match.GetCrewFor(user.UUID);

      return crew.Color.ToHexCode();
    };
    _chatBox.StopTrackingAll();
    _chatBox.StartTracking(match.MatchChat);
    _chatBox.StartTracking(match.CrewChat);
  }

  private void OnSendChat(ChatRequest req) {
    DiomedesPlugin.NetworkManager.SendPacket(new ChatRequestPacket {
      Request = req,
    });
  }

  /// <summary>
  /// Undoes the chat subscription made in Setup.
  /// </summary>
  private void OnDisable() {
    _chatBox.OnSendChat -= OnSendChat;
  }
}
