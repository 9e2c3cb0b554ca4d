/*
 * Runs the client side of a bingo match, driven by packets that a lazily built register routes to
 * private handlers. A generate request makes a board from a seed and sends it. A received board is
 * turned into live challenge objects whose completion handlers, on the captain's client only,
 * report the cell as a one-byte ID. Completion packets map that ID back to a cell and record it
 * for the named crew. The game-over packet fills the end-of-run text. Completions are reset per
 * game in OnGameStart, and challenges are cleaned up when handlers are unregistered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Athena;
using Dawn;
using Dawn.Utils;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.Match;
using Diomedes.Client.UI.Settings;
using Diomedes.Shared;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.Bingo;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Diomedes.Client.GameMode;

public class ClientBingoGame : ClientGameMode
{
    public override string Name => "Bingo";

    /// <summary>
    /// Both events start with an empty delegate, so raising them with no subscribers does not
    /// throw.
    /// </summary>
    public event Action<CrewInfo, BingoChallenge> OnChallengeCompletedByCrew = delegate { };
    public event Action OnBingoBoardReady = delegate { };

    // Challenges each crew has completed.
    public Dictionary<CrewInfo, List<BingoChallenge>> Completions { get; private set; } = new();

    // Needed for completing challenges.
    public BingoBoard? BoardData { get; private set; }
    public BingoChallenge[,]? RealBoard { get; private set; }

    public ClientBingoGame(ClientMatch match) : base(match) { }

    public override QuotaRequirement DetermineQuota(int quota) => QuotaRequirement.KeepVanilla();

    [AthenaPacketHandler]
    private void OnBingoBoardPacket(BingoBoardPacket packet)
    {
        BoardData = packet.Board;

        // RealBoard takes the dimensions of the received squares. NamespaceID indexes the board's
        // Namespaces table, and each cell gets a new challenge from the factory registered under
        // that namespace and key.
        RealBoard = new BingoChallenge[BoardData.Squares.GetLength(0), BoardData.Squares.GetLength(1)];
        for (int x = 0; x < BoardData.Squares.GetLength(0); x++)
        {
            for (int y = 0; y < BoardData.Squares.GetLength(1); y++)
            {
                BingoSquare square = BoardData.Squares[x, y];
                NamespacedKey<ChallengeInfo> namespacedKey = NamespacedKey<ChallengeInfo>.From(BoardData.Namespaces[square.NamespaceID], square.Key);

                RealBoard[x, y] = DiomedesContent.Challenges[namespacedKey].Factory();
                // Each handler captures its own x and y, so a completion reports the cell it came
                // from.
                RealBoard[x, y].OnCompleted += CreateOnComplete(namespacedKey, x, y);
            }
        }

        // Subscribers are told only after every cell holds a challenge with its handler attached.
        OnBingoBoardReady();

        Logger.Information("Got bingo board!\n{Board}", BoardData.Squares);
    }

    private Action CreateOnComplete(NamespacedKey<ChallengeInfo> key, int x, int y)
    {
        return () =>
        {
            // Only the crew captain's client sends the completion, and on other clients the event
            // does nothing.
            if (Match.IsCaptain)
            {
                // The cell is packed as x * width + y, with width being GetLength(0), so on a 5x5
                // board x = 2, y = 3 gives 13. The byte cast keeps only the low eight bits, so IDs
                // stay distinct only while the value is below 256.
                byte challengeID = (byte)(x * RealBoard.GetLength(0) + y);
                DiomedesPlugin.NetworkManager.SendPacket(new BingoChallengeCompletePacket()
                {
                    ChallengeID = challengeID,
                });
                Logger.Debug("BingoChallenge.OnComplete; key = {Key}; i = {i}; x = {x}; y = {y}", key, challengeID, x, y);
            }
        };
    }

    [AthenaPacketHandler]
    private void OnBingoChallengeCompletedPacket(BingoChallengeCompletedPacket packet)
    {
        try
        {
            byte i = packet.ChallengeID;
            byte crewID = packet.CrewID;
            // Decodes with the same width used for encoding: 13 on a 5x5 board gives x = 13 / 5 =
            // 2 and y = 13 % 5 = 3.
            int x = Mathf.FloorToInt(i / RealBoard.GetLength(0));
            int y = i % RealBoard.GetLength(0);

            Logger.Debug("OnBingoChallengeCompletedPacket; crewID = {CrewID}; i = {i}; x = {x}; y = {y}", crewID, i, x, y);

            // A list for this crew must already exist, which OnGameStart sets up. An unknown crew
            // ID, or a packet arriving before any board, throws and is logged by the catch below.
            Completions[Match.Crews[crewID]].Add(RealBoard[x, y]);
            OnChallengeCompletedByCrew(Match.Crews[crewID], RealBoard[x, y]);
            Logger.Debug("Challenge: {Key} completed by {Crew}", BoardData.Squares[x, y].Key, Match.Crews[crewID].Name);
        }
        catch (Exception ex)
        {
            Logger.Error("Something went wrong when trying to complete a bingo challenge {Exception}", ex);
        }
    }

    public override void OnGameStart()
    {
        base.OnGameStart();
        
        // Clearing first drops entries from an earlier game, including crews no longer in the
        // match, before each current crew gets an empty list.
        Completions.Clear();

        // Setup completions for each crew.
        foreach (CrewInfo crew in Match.Crews.Values)
            Completions[crew] = new List<BingoChallenge>();
    }

    [AthenaPacketHandler]
    private void OnGenerateDataPacket(GenerateDataRequestPacket packet)
    {
        // The board comes from the seed carried in the request and every registered challenge, and
        // the result goes out as a BingoBoardPacket.
        BingoBoardGenerator boardGenerator = new(new System.Random(packet.Seed), DiomedesContent.Challenges.Values.ToList());
        BingoBoard board = boardGenerator.Generate();
        DiomedesPlugin.NetworkManager.SendPacket(new BingoBoardPacket()
        {
            Board = board
        });
    }

    [AthenaPacketHandler]
    private void OnGameOverPacket(GameOverPacket packet)
    {
        byte winningCrewID = packet.BingoWinningCrew;
        StringBuilder winnersCrewBuilder = new StringBuilder();
        // This throws if the winning crew ID is not a key in Match.Crews.
        var winnerCrew = Match.Crews[winningCrewID];
        
        winnersCrewBuilder.AppendLine($"Match winner: {winnerCrew.Name}");
        foreach (var winningCrewUser in winnerCrew.Users)
        {
            winnersCrewBuilder.AppendLine($"{winningCrewUser.Username}");
        }
        
        // The stats text holds a line with the winning crew's name, followed by one username per
        // line.
        HUDManager.Instance.EndOfRunStatsText.text = winnersCrewBuilder.ToString();
        HUDManager.Instance.StartCoroutine(HandleFiredAnimator());
    }

    /// <summary>
    /// Sets the animator's gameOver flag, waits five seconds, then clears it. It runs as a
    /// coroutine started on the HUD manager.
    /// </summary>
    private IEnumerator HandleFiredAnimator()
    {
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", true);
        yield return new WaitForSeconds(5f);
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", false);
    }

    public override void InitSettings(UI_MatchSettings settings)
    {
        base.InitSettings(settings);
        // For UI
        AcceptableSettingType<bool> allowOvertime;
        // When the settings contain the overtime toggle, it is switched on; otherwise nothing
        // changes.
        if(settings.TryGetSetting("Main Settings", "Allow Overtime?", out allowOvertime))
            allowOvertime.EditValue(true);
    }

    #region Packet-stuff

    PacketRegister? _router;

    private PacketRegister Router
    {
        get
        {
            // The register is built once and cached, so Register and Unregister get the same
            // instance. Each entry reads its packet from the reader, calls the handler
            // synchronously and returns an already completed task.
            return _router ??= new PacketRegister()
                .RegisterPacket(BingoBoardPacket.ID, (reader, _) =>
                {
                    BingoBoardPacket packet = BingoBoardPacket.AthenaReadFrom(reader);
                    OnBingoBoardPacket(packet);
                    return Task.CompletedTask;
                })
                .RegisterPacket(BingoChallengeCompletedPacket.ID, (reader, _) =>
                {
                    BingoChallengeCompletedPacket packet = BingoChallengeCompletedPacket.AthenaReadFrom(reader);
                    OnBingoChallengeCompletedPacket(packet);
                    return Task.CompletedTask;
                })
                .RegisterPacket(GenerateDataRequestPacket.ID, (reader, _) =>
                {
                    GenerateDataRequestPacket packet = GenerateDataRequestPacket.AthenaReadFrom(reader);
                    OnGenerateDataPacket(packet);
                    return Task.CompletedTask;
                })
                .RegisterPacket(GameOverPacket.ID, (reader, _) =>
                {
                    GameOverPacket packet = GameOverPacket.AthenaReadFrom(reader);
                    OnGameOverPacket(packet);
                    return Task.CompletedTask;
                });
        }
    }

    /// <inheritdoc />
    public override void RegisterNetworkHandlers(INetworkConnection conn)
    {
        base.RegisterNetworkHandlers(conn);
        conn.Register(Router);
    }

    /// <inheritdoc />
    public override void UnregisterNetworkHandlers(INetworkConnection conn)
    {
        base.UnregisterNetworkHandlers(conn);
        conn.Unregister(Router);
        // Cleanup runs only if a board was received; without one, the empty array makes the loop
        // do nothing.
        foreach (BingoChallenge challenge in RealBoard ?? new BingoChallenge[0, 0])
            challenge.Cleanup();
    }

    #endregion
}
