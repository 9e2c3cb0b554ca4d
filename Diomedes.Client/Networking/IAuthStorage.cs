/*
 * Reads, saves and clears a stored session token for the client.
 */
namespace Diomedes.Client.Networking;

public interface IAuthStorage
{
    bool TryGetSessionToken(out string? token);
    void SaveSessionToken(string token);
    void ClearSessionToken();
}
