/*
 * Session tokens are 32 bytes from the cryptographic random generator, encoded as 44-character
 * Base64. A token is hashed with SHA-256 over its UTF-8 bytes and returned as 64 lowercase hex
 * characters. The hash is deterministic, so the same token string always maps to the same stored
 * value.
 */
using System.Security.Cryptography;
using System.Text;

namespace Diomedes.Shared.Util;

public static class SessionTokenHelpers
{
    public static string GenerateSessionToken()
    {
        var bytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(bytes);
        }

        return Convert.ToBase64String(bytes);
    }

    public static string HashSessionToken(string token)
    {
        var tokenBytes = Encoding.UTF8.GetBytes(token);
        
        using (var sha = SHA256.Create())
        {
            var hashBytes = sha.ComputeHash(tokenBytes);
            return BytesToHex(hashBytes);
        }
    }

    private static string BytesToHex(byte[] bytes)
    {
        var result = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes)
        {
            result.Append(b.ToString("x2"));
        }

        return result.ToString();
    }
}
