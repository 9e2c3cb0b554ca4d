namespace Diomedes.Client.Patch;

/// <summary>
/// Chooses the launch option right after the final setting skip finishes.
/// </summary>
internal static class PreInitScenePatch {
    internal static void Init() {
        // This basically just removes a few frames of nothingness.
        On.PreInitSceneScript.SkipToFinalSetting += (orig, self) => {
            orig(self);
            self.ChooseLaunchOption(true);
        };
    }
}
