/*
 * Completes on the first jetpack explosion that BingoPatches reports, whoever caused it, and shows
 * the jetpack icon from LethalContent.
 */
using Dawn;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_ExplodeJetpack : BingoChallenge
{
    public BC_ExplodeJetpack()
    {
        BingoPatches.OnExplodeJetpack += OnExplodeJetpack;
    }

    private void OnExplodeJetpack(JetpackItem item)
    {
        Complete();
    }

	protected internal override void Cleanup()
	{
		base.Cleanup();
        BingoPatches.OnExplodeJetpack -= OnExplodeJetpack;
	}

	public override BingoUIState CreateUI()
	{
        return new BingoUIState()
        {
            Name = "Explode a jetpack"
        }.AddCarosuelSprite(LethalContent.Items[ItemKeys.Jetpack].Item.itemIcon);
	}
}
