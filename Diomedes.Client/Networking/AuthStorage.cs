/*
 * Keeps one session token per key string in the plugin's shared data container, under a
 * diomedes-namespaced key; an empty string stands for no token.
 */
using Dawn;

namespace Diomedes.Client.Networking;

internal class AuthStorage : IAuthStorage
{
    private readonly NamespacedKey SessionTokenKey;

    public AuthStorage(string key)
    {
        SessionTokenKey = NamespacedKey.From("diomedes", "session_token_" + key);
    }

    public bool TryGetSessionToken(out string? token)
    {
        token = DiomedesPlugin.DiomedesDataContainer.GetOrSetDefault(SessionTokenKey, string.Empty);
        // Whitespace-only tokens also count as no token.
        return !string.IsNullOrWhiteSpace(token);
    }

    public void SaveSessionToken(string token)
    {
        DiomedesPlugin.DiomedesDataContainer.Set(SessionTokenKey, token);
    }

    public void ClearSessionToken()
    {
        DiomedesPlugin.DiomedesDataContainer.Set(SessionTokenKey, string.Empty);
    }
}
