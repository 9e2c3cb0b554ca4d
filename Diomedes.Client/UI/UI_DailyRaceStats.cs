/*
 * Declares an empty public UI class with no members or behavior.
 */
namespace Diomedes.Client.UI;

public class UI_DailyRaceStats {
}
