/*
 * The manifest stored as package.json inside a .pspkg, naming the product, its version and every
 * payload file.
 */
using System.Collections.Generic;

namespace TorveVia.Toolkit.Models;

/// <summary>
/// The package.json manifest of a .pspkg package.
/// </summary>
public sealed class PackageManifest
{
    public string ProductId { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public ReleaseChannel Channel { get; set; }
    /// <summary>
    /// Checked on import; a mismatch fails with a message containing "SHA256 verification failed".
    /// </summary>
    public string PackageHash { get; set; } = string.Empty;
    public List<PackageFileManifest> Files { get; set; } = new();
}
