/*
 * Completes when the scrap total reported at the end of a day is at least _amount. Each day is
 * checked on its own, and no running total is kept.
 */
namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_CollectScrapInDay : BingoChallenge
{
	private readonly int _amount;
	public BC_CollectScrapInDay(int amount)
	{
		_amount = amount;
        BingoPatches.OnEndOfDay += OnEndOfDay;
    }

    private void OnEndOfDay(int scrapCollected)
    {
        if (scrapCollected >= _amount)
            Complete();
    }

	protected internal override void Cleanup()
	{
        base.Cleanup();
        BingoPatches.OnEndOfDay -= OnEndOfDay;
	}

	public override BingoUIState CreateUI()
	{
        return new BingoUIState()
        {
            Name = $"Collect ${_amount} or more in a day"
        };
	}
}
