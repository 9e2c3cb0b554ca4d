/*
 * Tracks apparatus pickups within the current quota as fractional progress, where each apparatus
 * adds a third. A new quota resets both the count and the progress to zero. The handlers attached
 * in the constructor are detached in Cleanup.
 */
using Dawn;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_ApparatusOverQuota : BingoProgressChallenge
{
    private int _amountCollected = 0;

    public BC_ApparatusOverQuota()
    {
        BingoPatches.OnScrapCollected += OnScrapCollected;
        BingoPatches.OnNewQuota += OnNewQuota;
    }

    private void OnNewQuota()
    {
        _amountCollected = 0;
        SetProgress(0);
    }

    void OnScrapCollected(GrabbableObject scrap)
    {
        if (scrap.itemProperties.GetDawnInfo().Key != ItemKeys.Apparatus)
            return;
        _amountCollected++;
        // For example, the second apparatus gives 2 / 3f, about 0.67, and the third gives 1. The
        // count is not capped here, so a fourth would give about 1.33.
        SetProgress(_amountCollected / 3f);
    }

    protected internal override void Cleanup()
    {
        base.Cleanup();
        BingoPatches.OnScrapCollected -= OnScrapCollected;
        BingoPatches.OnNewQuota -= OnNewQuota;
    }

    public override BingoUIState CreateUI()
    {
        return new BingoUIState()
        {
            Name = "Collect 3 Apparatuses in 1 Quota"
        }.AddCarosuelSprite(LethalContent.Items[ItemKeys.Apparatus].Item.itemIcon);
    }
}
