/*
 * Builds the bingo board UI from the game's RealBoard and keeps it in step with the game's events.
 * Setup subscribes to the board-ready and crew-completion events, and fills the board at once if
 * it already exists. FillBoard makes one square per challenge, listens to progress changes of
 * progress challenges and replays earlier completions. Refresh rebuilds a square's text from its
 * name, progress and completing crews. The unsubscribe actions in _cleanup run on every rebuild
 * and on destroy, so old challenges stop updating removed squares.
 */
using System;
using System.Collections.Generic;
using Dawn.Utils;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared.Data.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Diomedes.Client.UI.Bingo;

/// <summary>
/// The bingo board in the quick menu: each square shows its challenge, its progress and the crews that completed it.
/// </summary>
public class UI_BingoBoard : MonoBehaviour {
  [SerializeField]
  private Transform _grid;

  [SerializeField]
  private Image _squarePrefab;

  private ClientBingoGame _game;
  /// <summary>
  /// Starts empty, so OnChallengeCompletedByCrew ignores completions until FillBoard has built
  /// squares.
  /// </summary>
  private Square[,] _squares = new Square[0, 0];
  /// <summary>
  /// Unsubscribe actions for the progress handlers that FillBoard attached.
  /// </summary>
  private readonly List<Action> _cleanup = [];

  /// <summary>
  /// The per-square state that Refresh renders. CompletedBy is a comma-joined list of crew names,
  /// and null while no crew has completed the square.
  /// </summary>
  private class Square {
    public Image Background;
    public TextMeshProUGUI Text;
    public string Name;
    public float? Progress;
    public string CompletedBy;
  }

  internal void Setup(ClientBingoGame game) {
    _game = game;
    game.OnBingoBoardReady += FillBoard;
    game.OnChallengeCompletedByCrew += OnChallengeCompletedByCrew;
    // If the board is already there, fill now rather than wait for OnBingoBoardReady.
    if(game.RealBoard != null) {
      FillBoard();
    }
  }

  private void OnDestroy() {
    // Setup never ran, so there is nothing to unsubscribe.
    if(_game == null) {
      return;
    }
    _game.OnBingoBoardReady -= FillBoard;
    _game.OnChallengeCompletedByCrew -= OnChallengeCompletedByCrew;
    _cleanup.ForEach(it => it());
  }

  private void FillBoard() {
    // Detaches the previous board's progress handlers before its squares are destroyed.
    _cleanup.ForEach(it => it());
    _cleanup.Clear();
    _grid.KillAllChildren();

    var board = _game.RealBoard!;
    _squares = new Square[board.GetLength(0), board.GetLength(1)];
    for(int x = 0; x < board.GetLength(0); x++) {
      for(int y = 0; y < board.GetLength(1); y++) {
        var background = Instantiate(_squarePrefab, _grid);
        var square = _squares[x, y] = new Square {
          Background = background,
          Text = background.GetComponentInChildren<TextMeshProUGUI>(true),
          Name = board[x, y].CreateUI().Name,
        };
        if(board[x, y] is BingoProgressChallenge progressChallenge) {
          square.Progress = progressChallenge.CurrentProgress;
          // Kept in a variable so the cleanup can remove this same delegate.
          Action<float> onProgress = progress => {
            square.Progress = progress;
            Refresh(square);
          };
          progressChallenge.OnNewProgress += onProgress;
          _cleanup.Add(() => progressChallenge.OnNewProgress -= onProgress);
        }
        Refresh(square);
      }
    }

    // Replays completions recorded before the board was built, so those squares get their colour
    // and crew names.
    foreach(var (crew, challenges) in _game.Completions) {
      challenges.ForEach(challenge => OnChallengeCompletedByCrew(crew, challenge));
    }
  }

  private void OnChallengeCompletedByCrew(CrewInfo crew, BingoChallenge challenge) {
    var board = _game.RealBoard;
    // Length is the total cell count, for example 25 for a 5x5 board. A mismatch means the squares
    // were not built for this board.
    if(board == null || _squares.Length != board.Length) {
      return;
    }
    for(int x = 0; x < board.GetLength(0); x++) {
      for(int y = 0; y < board.GetLength(1); y++) {
        if(board[x, y] != challenge) continue;
        var square = _squares[x, y];
        // For example, a crew Red gives "Red", then Blue gives "Red, Blue". The background takes
        // the latest crew's colour.
        square.CompletedBy = square.CompletedBy == null ? crew.Name : $"{square.CompletedBy}, {crew.Name}";
        square.Background.color = crew.Color.ToUnityColor();
        Refresh(square);
      }
    }
  }

  private static void Refresh(Square square) {
    var text = square.Name;
    // Progress shows only until a crew completes the square; for example, 0.456 shows as 46%.
    if(square.Progress != null && square.CompletedBy == null) {
      text += $"\n{Mathf.RoundToInt(square.Progress.Value * 100)}%";
    }
    if(square.CompletedBy != null) {
      text += $"\nCompleted by {square.CompletedBy}";
    }
    square.Text.text = text;
  }
}
