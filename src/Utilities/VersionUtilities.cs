/*
 * Decides whether an available version string should be treated as newer than the installed one.
 */
using System;

namespace TorveVia.Toolkit.Utilities;

/// <summary>
/// Version comparison helpers.
/// </summary>
public static class VersionUtilities
{
    public static bool IsNewerVersion(string availableVersion, string installedVersion)
    {
        if (Version.TryParse(availableVersion, out var available) &&
            Version.TryParse(installedVersion, out var installed))
        {
            // When both strings parse, they are compared numerically, so "1.10.0" beats "1.9.0".
            // Otherwise any difference other than case counts as newer, e.g. "1.0-beta" against
            // "1.0".
            return available > installed;
        }

        return !string.Equals(
            availableVersion,
            installedVersion,
            StringComparison.OrdinalIgnoreCase);
    }
}
