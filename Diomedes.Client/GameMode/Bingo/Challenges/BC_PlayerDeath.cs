/*
 * Completes on a player death that passes the optional CauseOfDeath and DeathLocation filters. The
 * UI shows the name given to the constructor as it is.
 */
namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_PlayerDeath : BingoChallenge
{
    string _name;
    public BC_PlayerDeath(string name) {
        _name = name;
        BingoPatches.OnPlayerDied += OnPlayerDied;
    }

    public CauseOfDeath? CauseOfDeath { get; set; } = null;
    public Location? DeathLocation { get; set; } = null;

    void OnPlayerDied(GameNetcodeStuff.PlayerControllerB player, CauseOfDeath death)
    {
        // The this. prefix selects the property, because the enum type CauseOfDeath shares its
        // name.
        if(this.CauseOfDeath != null && this.CauseOfDeath != death)
            return;
        // Position is read from the player when the event fires. Inside the factory is checked
        // against Inside, the ship room against InShip, and neither counts as Outside. A player
        // flagged both inside the factory and in the ship room must match both flags.
        if (DeathLocation != null) {
            if (player.isInsideFactory && !DeathLocation.Value.HasFlag(Location.Inside))
                return;
            if (player.isInHangarShipRoom && !DeathLocation.Value.HasFlag(Location.InShip))
                return;
            if (!player.isInsideFactory && !player.isInHangarShipRoom && !DeathLocation.Value.HasFlag(Location.Outside))
                return;
        }

        Complete();
    }

	protected internal override void Cleanup()
    {
        base.Cleanup();
        BingoPatches.OnPlayerDied -= OnPlayerDied;
    }

	public override BingoUIState CreateUI()
    {
        return new BingoUIState()
        {
            Name = _name
        };
    }

    [Flags]
    public enum Location
    {
        Inside = 1 << 0,
        Outside = 1 << 1,
        InShip = 1 << 2,
    }
}
