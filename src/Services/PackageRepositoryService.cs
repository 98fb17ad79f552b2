/*
 * Reads the product feed from product-feed.json in a Repository folder under application data, and
 * writes a two-product starter feed the first time that file is missing. LoadFeed catches every
 * exception and returns a new empty RemoteProductFeed in its place, so read, parse and write
 * failures all look like an empty feed. A parsed feed whose Products is null gets an empty list.
 * Nothing is fetched over the network; PackageUrl values are carried but not used here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Handles loading software release manifests from an update repository.
///
/// Source:
/// - local JSON feed
/// </summary>
public sealed class PackageRepositoryService
{
    private readonly string repositoryFolder;
    private readonly string feedFilePath;

    public PackageRepositoryService()
    {
        var appData =
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);

        repositoryFolder =
            Path.Combine(
                appData,
                "TorveViaToolkit",
                "Repository");

        // The folder is created at construction, but the feed file is written only on the first
        // LoadFeed.
        Directory.CreateDirectory(repositoryFolder);

        feedFilePath =
            Path.Combine(
                repositoryFolder,
                "product-feed.json");
    }

    public RemoteProductFeed LoadFeed()
    {
        try
        {
            // Seeding runs inside the try, so a failure while writing the starter file also ends
            // in an empty feed.
            EnsureDefaultFeedExists();

            var json =
                File.ReadAllText(feedFilePath);

            // Case-insensitive matching lets keys such as productId or ProductId bind to the same
            // property.
            var feed =
                JsonSerializer.Deserialize<RemoteProductFeed>(
                    json,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

            if (feed == null)
            {
                return new RemoteProductFeed();
            }

            if (feed.Products == null)
            {
                feed.Products = new List<RemoteProductFeedItem>();
            }

            return feed;
        }
        catch
        {
            // The caller cannot tell an unreadable or invalid file apart from a feed with no
            // products.
            return new RemoteProductFeed();
        }
    }

    private void EnsureDefaultFeedExists()
    {
        // An existing file is never replaced, even if it is empty or invalid; LoadFeed then keeps
        // returning an empty feed.
        if (File.Exists(feedFilePath))
        {
            return;
        }

        var starterFeed = new RemoteProductFeed
        {
            FeedVersion = "1.0",

            Products = new List<RemoteProductFeedItem>
            {
                new RemoteProductFeedItem
                {
                    ProductId = "bar-timer",
                    LatestVersion = "1.1.0",
                    Channel = ReleaseChannel.Stable,
                    PackageUrl = "",
                    ReleaseNotesUrl = "",
                    Changelog = "Initial release.",
                    PackageHash = "",
                    IsAvailable = true
                },

                new RemoteProductFeedItem
                {
                    ProductId = "unirenko-advisor",
                    LatestVersion = "1.0.0",
                    Channel = ReleaseChannel.Stable,
                    PackageUrl = "",
                    ReleaseNotesUrl = "",
                    Changelog = "Initial release.",
                    PackageHash = "",
                    IsAvailable = true
                }
            }
        };

        var json =
            JsonSerializer.Serialize(
                starterFeed,
                new JsonSerializerOptions
                {
                    WriteIndented = true
                });

        File.WriteAllText(
            feedFilePath,
            json);
    }
}
