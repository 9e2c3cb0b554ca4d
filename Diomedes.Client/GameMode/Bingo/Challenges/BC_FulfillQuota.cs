/*
 * Reports progress as the game's count of fulfilled quotas divided by the target, updated only
 * when a new quota starts. For example, a target of 4 with 2 fulfilled gives 0.5.
 */
namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_FulfillQuota : BingoProgressChallenge
{
	private readonly int _quota;

	public BC_FulfillQuota(int quota)
	{
		_quota = quota;
        BingoPatches.OnNewQuota += OnNewQuota;
    }

    private void OnNewQuota()
    {
        SetProgress(TimeOfDay.Instance.timesFulfilledQuota / (float)_quota);
    }

	protected internal override void Cleanup()
	{
        base.Cleanup();
        BingoPatches.OnNewQuota -= OnNewQuota;
	}

	public override BingoUIState CreateUI()
	{
        return new BingoUIState()
        {
            Name = $"Fulfill Quota {_quota}"
        };
	}
}
