/*
 * Adds the bingo board to the in-game quick menu. After vanilla Start, and only when the current
 * match's game mode is a bingo game, the board prefab is created under menuContainer and bound to
 * that game.
 */
using Diomedes.Client.GameMode;
using Diomedes.Client.UI.Bingo;

namespace Diomedes.Client.Patch;

internal static class QuickMenuManagerPatch {
    internal static void Init() {
        On.QuickMenuManager.Start += Start;
    }

    private static void Start(On.QuickMenuManager.orig_Start orig, QuickMenuManager self) {
        orig(self);

        if (DiomedesPlugin.CurrentMatch != null) {
            if (DiomedesPlugin.CurrentMatch.GameMode is ClientBingoGame bingoGame) {
                var boardUi = Object
                    .Instantiate(DiomedesPlugin.BingoAssets.BingoBoardUI, self.menuContainer.transform)
                    .GetComponent<UI_BingoBoard>();
                boardUi.Setup(bingoGame);
            }
        }
    }
}
