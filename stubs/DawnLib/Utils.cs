// Replacement for DawnLib (not served here), written from Diomedes' calls: the small utilities of Dawn.Utils (HUD tips, ranges,
// singletons that find the live component, transform/string/player helpers) and Dawn.Extensions (pressing a button).
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Dawn.Utils
{
    public class HUDDisplayTip(string header, string body, HUDDisplayTip.AlertType type = HUDDisplayTip.AlertType.Hint)
    {
        public enum AlertType { Hint, Warning, Success }

        public string Header { get; } = header;
        public string Body { get; } = body;
        public AlertType Type { get; } = type;
    }

    public static class HUDManagerExtensions
    {
        public static void DisplayTip(this HUDManager hud, HUDDisplayTip tip) =>
            hud.DisplayTip(tip.Header, tip.Body, tip.Type == HUDDisplayTip.AlertType.Warning);
    }

    public record BoundedRange(float Min, float Max);

    // Instance is the live T (found once, inactive ones included, and found again after it's destroyed).
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T? _instance;
        public static T? Instance => _instance != null ? _instance : _instance = FindObjectOfType<T>(true);
    }

    public class NetworkSingleton<T> : NetworkBehaviour where T : NetworkBehaviour
    {
        private static T? _instance;
        public static T? Instance => _instance != null ? _instance : _instance = FindObjectOfType<T>(true);
    }

    public static class TransformExtensions
    {
        public static void KillAllChildren(this Transform transform)
        {
            foreach (Transform child in transform) UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static class StringExtensions
    {
        // "dust_clouds" -> "Dust Clouds"; null and "" stay as they are.
        public static string ToCapitalized(this string? text) => string.IsNullOrEmpty(text) ? text! :
            string.Join(' ', text.Split('_', StringSplitOptions.RemoveEmptyEntries).Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
    }

    public static class PlayerControllerBExtensions
    {
        public static bool IsLocalPlayer(this PlayerControllerB player) =>
            GameNetworkManager.Instance != null && player == GameNetworkManager.Instance.localPlayerController;
    }
}

namespace Dawn.Extensions
{
    public static class ButtonExtensions
    {
        // What a click does: the listeners run when the button can be clicked.
        public static void Press(this Button button)
        {
            if (button.interactable) button.onClick.Invoke();
        }
    }
}
