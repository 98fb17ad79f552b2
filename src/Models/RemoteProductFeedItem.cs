/*
 * One entry of the product feed: a product's latest version, where its package and release notes
 * are, and the hash that package should have.
 */
namespace TorveVia.Toolkit.Models;

/// <summary>
/// One product's latest release in the product feed.
/// </summary>
public sealed class RemoteProductFeedItem
{
    public string ProductId { get; set; } = string.Empty;
    public string LatestVersion { get; set; } = string.Empty;
    public ReleaseChannel Channel { get; set; }
    public string PackageUrl { get; set; } = string.Empty;
    public string ReleaseNotesUrl { get; set; } = string.Empty;
    public string Changelog { get; set; } = string.Empty;
    public string PackageHash { get; set; } = string.Empty;
    public bool IsAvailable { get; set; }
}
