/*
 * Keeps one nameplate per player under _parent; Setup rebuilds the list, and after that nameplates
 * are added or removed as the match raises join and leave events. A click on a nameplate's icon
 * builds a dropdown at that moment from the current host, captain and crew state. Each action in
 * it sends one packet: kick, promote host, move crew, or promote captain.
 */
using Diomedes.Client.Match;
using Diomedes.Shared;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.Packets;
using System.Collections.Generic;
using UnityEngine;
using Dawn.Utils;
using static Dawn.Utils.TransformExtensions;

namespace Diomedes.Client.UI;

public class UI_MatchPlayerList : MonoBehaviour {
  [SerializeField]
  private UI_PlayerNameplate _nameplatePrefab;

  [SerializeField]
  private Transform _parent;

  /// <summary>
  /// Keyed by UserInfo, so a leave event must carry a key equal to the one its join event added.
  /// </summary>
  private Dictionary<UserInfo, UI_PlayerNameplate> _nameplates = new();
  private ClientMatch _match;

  internal void Setup(ClientMatch match) {
    _match = match;
    // Setup fully resets the list, so binding to a new match drops the old nameplates first.
    _nameplates = [];

    _parent.KillAllChildren();
    foreach(var user in match.AllPlayers()) {
      AddPlayer(user);
    }

    match.OnPlayerJoined += AddPlayer;
    match.OnPlayerLeft += RemovePlayer;
  }

  private void OnDestroy() {
    _match.OnPlayerJoined -= AddPlayer;
    _match.OnPlayerLeft -= RemovePlayer;
  }

  private void AddPlayer(UserInfo userInfo) {
    UI_PlayerNameplate nameplate = Instantiate(_nameplatePrefab, _parent);
    _nameplates[userInfo] = nameplate;
    nameplate.Setup(_match, userInfo);

    nameplate.OnPlayerIconClick += () => {
      //Be as reactive as possible to allow a choice at
      //all times
      var menu = Singleton<DiomedesMenuManager>.Instance.CreateDropdown();

      if(_match.IsHost) {
        if(userInfo.UUID != DiomedesPlugin.NetworkManager.LocalUser.UUID) {
          menu.AddButton("Kick Player", () => {
            KickPlayerPacket packet = new() {
              UUID = userInfo.UUID,
            };
            DiomedesPlugin.NetworkManager.SendPacket(packet);
          });

          menu.AddButton("Promote Host", () => {
            NewMatchHostPacket packet = new() {
              UUID = userInfo.UUID,
            };
            DiomedesPlugin.NetworkManager.SendPacket(packet);
          });
        }

        // Offered for every crew, including the player's current one, and also on the host's own
        // nameplate; each lambda captures its own loop variable.
        foreach(var info in _match.Crews.Values) {
          menu.AddButton("Move: " + info.Name, () => {
            DiomedesMenuManager.Logger.Debug("Moving: {UserName} to crew of {CrewInfoName}", userInfo.Username, info.Name);
            PlayerMovedCrewPacket packet = new() {
              UUID = userInfo.UUID,
              CrewID = info.ID,
            };
            DiomedesPlugin.NetworkManager.SendPacket(packet);
          });
        }

      }

      if(userInfo.UUID != DiomedesPlugin.NetworkManager.LocalUser.UUID) {
        var localCrewInfo = _match.LocalUserCrew;
        var crewInfo = _match.GetCrewFor(userInfo.UUID);

        // Only a captain clicking another member of their own crew gets this option. For example,
        // a host who is also captain, clicking a crewmate with two crews present, sees five
        // buttons: kick, promote host, two moves and promote captain.
        if(_match.IsCaptain && localCrewInfo == crewInfo) {
          menu.AddButton("Promote Captain", () => {
            DiomedesMenuManager.Logger.Debug("Promoting: {UserName} to captain of {UserCrewName}", userInfo.Username, _match.LocalUserCrew.Name);
            NewCrewCaptainPacket packet = new() {
              UUID = userInfo.UUID,
            };
            DiomedesPlugin.NetworkManager.SendPacket(packet);
          });
        }
      }

      menu.Finish();
    };
  }

  private void RemovePlayer(UserInfo userInfo) {
    // Throws KeyNotFoundException for a user who never got a nameplate.
    var nameplate = _nameplates[userInfo];
    DestroyImmediate(nameplate.gameObject); // at once: packets later in this frame must not update a player who left
    _nameplates.Remove(userInfo);
  }

}
