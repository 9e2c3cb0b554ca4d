/*
 * Hooks the main menu so that, once vanilla Awake and Start have run, it reports the state of the
 * Diomedes server connection. Init must be called for either hook to take effect. Awake adds a
 * prefab beside the menu buttons, but only in the MainMenu scene. Start reads the shared
 * NetworkManager state and raises at most one notification. It checks the connection, then the
 * version, then the login failure reason, then the local user, so the earliest problem wins.
 */
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared.Data;
using LoginFailReason = Diomedes.Shared.Data.User.LoginFailReason;

namespace Diomedes.Client.Patch;

internal static class MenuManagerPatch {
    internal static void Init() {
        On.MenuManager.Awake += AppendConnectedState;
        On.MenuManager.Start += DisplayFailConnectError;
    }

    private static void AppendConnectedState(On.MenuManager.orig_Awake orig, MenuManager self) {
        orig(self);

        if (SceneManager.GetActiveScene().name != "MainMenu") return;

        // Parented to the parent of menuButtons, so the prefab becomes a sibling of the button
        // group rather than a child of it.
        Object.Instantiate(DiomedesPlugin.Assets.MenuManagerPrefab, self.menuButtons.transform.parent);
    }

    private static void DisplayFailConnectError(On.MenuManager.orig_Start orig, MenuManager self) {
        orig(self);

        if (!DiomedesPlugin.NetworkManager.IsConnected) {
            self.DisplayMenuNotification("Failed to connect to the Diomedes Conductor!", "[ Uh oh ]");
            return;
        }

        // Versions must match exactly; any difference, including a newer server, shows the
        // mismatch message and stops further checks.
        if (DiomedesPlugin.NetworkManager.ServerInfo.Version != PluginInfo.PluginVersion) {
            self.DisplayMenuNotification(
                $"Diomedes version mismatch!\nServer is {DiomedesPlugin.NetworkManager.ServerInfo.Version}, Your version is {PluginInfo.PluginVersion}",
                "[ Uh oh ]"
            );
            return;
        }

        if (DiomedesPlugin.NetworkManager.LastFailReason.HasValue) {
            // The SessionTokenFailure arm throws instead of producing text, so reaching it ends
            // Start with an exception. Reasons not listed fall to the discard arm, which prints
            // the raw value. For a ban, a null Access restriction prints permanently instead of a
            // duration.
            var reason = DiomedesPlugin.NetworkManager.LastFailReason.Value switch {
                LoginFailReason.IsGuest  => "This server does not allow guest connections",
                LoginFailReason.Unlisted => "You are not whitelisted",
                LoginFailReason.DiscordAuthFailed => "Discord authentication failed, try again?",
                LoginFailReason.SessionTokenFailure =>
                    throw new NotImplementedException(
                        "SessionTokenInvalid. Should have been dealt with by the network manager?"),
                LoginFailReason.InvalidSteamId =>
                    "Steam IDs were mismatched, you must always use the same Steam account. Otherwise contact Diomedes support",
                LoginFailReason.BannedUser =>
                    $"You have been banned from Diomedes {DiomedesPlugin.NetworkManager.Restrictions.Access?.FormatLength() ?? "permanently"}",
                LoginFailReason.Internal => "An internal server exception occured!",
                LoginFailReason.Full => "The server is currently full, try again later!",
                var _ => $"Unknown fail reason, you probably need to update: {DiomedesPlugin.NetworkManager.LastFailReason.Value}",
            };
            self.DisplayMenuNotification(reason, "[ Okay ]");
            return;
        }

        if (DiomedesPlugin.NetworkManager.LocalUser == null) {
            self.DisplayMenuNotification("Failed to authenticate! Try restarting the game?", "[ Uh oh ]");
            return;
        }
    }
}
