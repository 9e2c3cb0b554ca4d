/*
 * Implements a configurable scrap challenge that works in one of two modes, and ItemKey narrows
 * either mode to one item type. With UseCountNotValue set, it completes after MaxValue matching
 * pickups, and the count can reset on each landing. Otherwise a single pickup whose value falls
 * within MinValue and MaxValue completes it. Setting Randomizer collapses a MinValue to MaxValue
 * range into one rolled number. CreateUI builds its text from the same properties.
 */
using System.Text;
using Dawn;
using Dawn.Utils;

namespace Diomedes.Client.GameMode.Bingo.Challenges;

public class BC_CollectScrap : BingoChallenge
{
    int _repeats = 0;
    string _itemName;

    public BC_CollectScrap(string itemName)
    {
        _itemName = itemName;
        BingoPatches.OnScrapCollected += OnScrapCollected;
        BingoPatches.OnLand += OnLand;
    }

    private void OnLand(DawnMoonInfo moon)
    {
        // Only the daily count mode resets, and a completed challenge keeps its count.
        if (!UseCountNotValue || !ResetDaily || IsCompleted)
            return;
        _repeats = 0;
    }

    private void OnScrapCollected(GrabbableObject scrapObject)
    {
        if (ItemKey != null && ItemKey != scrapObject.itemProperties.GetDawnInfo().TypedKey)
            return;

        // MinValue filters in both modes, so in count mode only items worth at least MinValue are
        // counted.
        if (MinValue != null && scrapObject.scrapValue < MinValue)
            return;
        // In count mode MaxValue is the target count and not a value cap, so this check is
        // skipped.
        if (UseCountNotValue == false && MaxValue != null && scrapObject.scrapValue > MaxValue)
            return;

        // For example, with MaxValue 3 the first two pickups raise _repeats to 1 and 2 and return,
        // and the third reaches 3 and completes. With MaxValue null, any matching pickup completes
        // at once.
        if (UseCountNotValue) {
            if (MaxValue != null && ++_repeats < MaxValue)
                return;
        }
        Complete();
    }

	protected internal override void Cleanup()
    {
        base.Cleanup();
        BingoPatches.OnScrapCollected -= OnScrapCollected; 
        BingoPatches.OnLand -= OnLand;
    }

	public override BingoUIState CreateUI()
    {
        StringBuilder sb = new("Collect ");
        sb.Append(_itemName);

        // After a roll in count mode only MaxValue is set, so one of the first two branches
        // applies. After a roll in value mode only MinValue is set, so the text reads "worth $X or
        // more".
        if (UseCountNotValue && MaxValue != null && ResetDaily) {
            sb.Append(" ");
            sb.Append(MaxValue);
            sb.Append(" times in a day");    
        } else if (UseCountNotValue && MaxValue != null) {
            sb.Append(" ");
            sb.Append(MaxValue);
            sb.Append(" times total");
        } else if (MinValue != null && MaxValue != null) {
            sb.Append(" worth between $");
            sb.Append(MinValue);
            sb.Append(" and $");
            sb.Append(MaxValue);
        } else if (MinValue != null) {
            sb.Append(" worth $");
            sb.Append(MinValue);
            sb.Append(" or more");
        } else if (MaxValue != null) {
            sb.Append(" worth $");
            sb.Append(MaxValue);
            sb.Append(" or less");
        }

        BingoUIState state = new() {
            Name = sb.ToString()
        };
        if (ItemKey != null) {
            if (LethalContent.Items.TryGetValue(ItemKey, out DawnItemInfo info)) {
                state.CarosuelSprites.Add(info.Item.itemIcon);
            }
        }

        return state;
    }

    public NamespacedKey<DawnItemInfo> ItemKey { get; set; } = null; // null so this will work to count all items based off of value or number of items
    public int? MinValue { get; set; } = null;
    public int? MaxValue { get; set; } = null;
    public bool UseCountNotValue { get; set; } = false;
    public bool ResetDaily { get; set; } = false;
    // The initializer sets these after the constructor has run: the range is rolled here, so set the randomizer after MinValue and MaxValue.
    public Random Randomizer {
        get;
        set {
            field = value;
            if (this.Randomizer != null) {
                if (MinValue != null && MaxValue != null) {
                    if (UseCountNotValue) {
                        // For example, a range of 2 to 5 rolls a value from 2 to 5 inclusive,
                        // because Next excludes its upper bound, hence the +1. Clearing MinValue
                        // leaves a pure count target.
                        MaxValue = Randomizer.Next(MinValue.Value, ((int)MaxValue) + 1);
                        MinValue = null;
                    } else {
                        MinValue = Randomizer.Next(MinValue.Value, ((int)MaxValue) + 1);
                        MaxValue = null;
                    }
                }
            }
        }
    }
}
