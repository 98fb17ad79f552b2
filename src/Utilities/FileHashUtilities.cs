/*
 * Computes a file's SHA-256 as 64 lowercase hex characters and compares it with an expected value.
 * A blank path or a missing file yields an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace TorveVia.Toolkit.Utilities;

/// <summary>
/// File hashing helpers.
///
/// Uses SHA256, which is commonly accepted for secure package verification.
/// </summary>
public static class FileHashUtilities
{
    public static string ComputeSha256(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        if (!File.Exists(filePath))
        {
            return string.Empty;
        }

        using var stream = File.OpenRead(filePath);
        using var sha256 = SHA256.Create();

        var hash = sha256.ComputeHash(stream);

        // BitConverter produces text like "AB-01"; removing the dashes and lowercasing turns bytes
        // 0xAB, 0x01 into "ab01".
        return BitConverter.ToString(hash)
            .Replace("-", string.Empty)
            .ToLowerInvariant();
    }

    public static bool VerifySha256(string filePath, string expectedHash)
    {
        // A blank expected hash counts as a match, which makes hashes optional. A missing file
        // gives "", so it fails any non-blank expected hash.
        if (string.IsNullOrWhiteSpace(expectedHash))
        {
            return true;
        }

        var actualHash = ComputeSha256(filePath);

        return string.Equals(
            actualHash,
            expectedHash,
            StringComparison.OrdinalIgnoreCase);
    }
}
