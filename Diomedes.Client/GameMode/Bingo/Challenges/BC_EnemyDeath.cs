/*
 * Completes on an enemy kill that passes the optional EnemyKey and DeathLocation filters; when
 * both are null, any kill counts.
 */
using Dawn;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_EnemyDeath : BingoChallenge
{
    string _enemyName;
    public BC_EnemyDeath(string enemyName)
    {
        _enemyName = enemyName;
        BingoPatches.OnEnemyKilled += OnEnemyKilled;
    }

    public NamespacedKey<DawnEnemyInfo> EnemyKey { get; set; } = null;
    public Location? DeathLocation { get; set; } = null;

    private void OnEnemyKilled(EnemyAI enemy)
    {
        if (EnemyKey != null && EnemyKey != enemy.enemyType.GetDawnInfo().Key)
            return;
        // Each check rejects the kill unless the enemy's position is among the allowed flags, and
        // an enemy neither outside nor in the ship counts as Inside. For example, Inside | InShip
        // rejects an outside kill. An enemy marked both outside and in the ship must match both
        // flags.
        if (DeathLocation != null) {
            if (enemy.isOutside && !DeathLocation.Value.HasFlag(Location.Outside))
                return;
            if (enemy.isInsidePlayerShip && !DeathLocation.Value.HasFlag(Location.InShip))
                return;
            if (!enemy.isOutside && !enemy.isInsidePlayerShip && !DeathLocation.Value.HasFlag(Location.Inside))
                return;
        }

        Complete();
    }

	protected internal override void Cleanup()
	{
        base.Cleanup();
        BingoPatches.OnEnemyKilled -= OnEnemyKilled;
    }

	public override BingoUIState CreateUI()
	{
        return new BingoUIState()
        {
            Name = "Kill " + _enemyName
        };
    }

    /// <summary>
    /// Marked as flags so that several locations can be allowed at once.
    /// </summary>
    [Flags]
    public enum Location
    {
        Inside = 1 << 0,
        Outside = 1 << 1,
        InShip = 1 << 2,
    }
}
