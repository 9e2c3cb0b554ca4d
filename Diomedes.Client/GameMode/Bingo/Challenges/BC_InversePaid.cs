/*
 * Completes when a player who was inverse-teleported onto a moon tagged Paid leaves the building
 * through an entrance teleport. The list of eligible players is filled by ship teleports, cleared
 * at the end of each day, and checked on entrance teleports.
 */
using Dawn;
using GameNetcodeStuff;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_InversePaid : BingoChallenge
{
    List<PlayerControllerB> _validPlayersForChallenge = new List<PlayerControllerB>();

    public BC_InversePaid() {
        BingoPatches.OnPlayerShipTeleport += OnPlayerShipTeleport;
        BingoPatches.OnEndOfDay += OnEndOfDay;
        BingoPatches.OnPlayerEntranceTeleport += OnPlayerEntranceTeleport;
    }

    private void OnEndOfDay(int scrapCollected)
    {
        _validPlayersForChallenge.Clear();
    }

    private void OnPlayerEntranceTeleport(PlayerControllerB player, EntranceTeleport teleport)
    {
        if (_validPlayersForChallenge.Contains(player) == false)
            return;
        // Teleports into the building are ignored, so only taking an exit completes the challenge.
        if (teleport.isEntranceToBuilding) {
            return;
        }
        Complete();
    }

    private void OnPlayerShipTeleport(PlayerControllerB player, ShipTeleporter teleporter)
    {
        // An inverse teleport on a moon without the Paid tag adds nothing. A normal ship teleport
        // removes the player, so a player who was sent by a normal teleport does not count.
        if (teleporter.isInverseTeleporter && StartOfRound.Instance.currentLevel.GetDawnInfo().HasTag(Tags.Paid)) {
            _validPlayersForChallenge.Add(player);
        }
        if (teleporter.isInverseTeleporter == false && _validPlayersForChallenge.Contains(player)) {
            _validPlayersForChallenge.Remove(player);
        }
    }

	protected internal override void Cleanup()
	{
        base.Cleanup();
        BingoPatches.OnPlayerShipTeleport -= OnPlayerShipTeleport;
        BingoPatches.OnEndOfDay -= OnEndOfDay;
        BingoPatches.OnPlayerEntranceTeleport -= OnPlayerEntranceTeleport;
	}

	public override BingoUIState CreateUI()
	{
        return new BingoUIState()
        {
            Name = "Inverse teleport into a paid moon and reach a exit"
        };
	}
}
