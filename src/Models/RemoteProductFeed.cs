using System.Collections.Generic;

namespace TorveVia.Toolkit.Models;

/// <summary>
/// The product feed read by PackageRepositoryService.
/// </summary>
public sealed class RemoteProductFeed
{
    public string FeedVersion { get; set; } = string.Empty;
    public List<RemoteProductFeedItem> Products { get; set; } = new();
}
