/*
 * Joins a product's catalog data (description, tier, download URL, expected package hash) with its
 * local install state and busy flags. The install tests show InstallOrUpdateAsync reading Version,
 * DownloadUrl and PackageHash, and setting InstalledVersion, PreviousVersion, IsInstalled and
 * InstallState.
 */
using System;

namespace TorveVia.Toolkit.Models;

/// <summary>
/// A catalog product together with its local install state.
/// </summary>
public sealed class ProductManifest
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ProductType Type { get; set; }
    public ProductTier Tier { get; set; }
    public string Version { get; set; } = string.Empty;
    public string InstalledVersion { get; set; } = string.Empty;
    public string PreviousVersion { get; set; } = string.Empty;
    public bool IsInstalled { get; set; }
    public ReleaseChannel Channel { get; set; }
    public DateTime? InstalledDate { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    /// <summary>
    /// The tests set this to either a local file path or an http URL, and both install.
    /// </summary>
    public string DownloadUrl { get; set; } = string.Empty;
    public string ReleaseNotesUrl { get; set; } = string.Empty;
    public string PackageHash { get; set; } = string.Empty;
    public bool IsBusy { get; set; }
    public string BusyText { get; set; } = string.Empty;
    public ProductInstallState InstallState { get; set; }
}
