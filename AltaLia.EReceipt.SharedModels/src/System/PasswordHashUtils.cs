/*
 * Extension that turns a byte array into its SHA-256 digest as 64 lowercase hex characters, or
 * null for null input.
 */
using System.Security.Cryptography;

namespace System
{
    public static class PasswordHashUtils
    {
        public static string? GetHash(this byte[]? value)
        {
            if (value == null)
            {
                return null;
            }

            using var sha256Hash = SHA256.Create();

            // BitConverter gives "AB-CD-..."; lowercasing and removing hyphens turns this into
            // "abcd...".
            return BitConverter.ToString(sha256Hash.ComputeHash(value)).ToLowerInvariant().Replace("-", "");
        }
    }
}
