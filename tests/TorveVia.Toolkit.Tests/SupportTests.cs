/*
 * Checks the supporting services against the test's own HOME: the local product feed, the support
 * bundle, persisted developer-mode settings and version comparison.
 */
using System.IO.Compression;
using TorveVia.Toolkit.Services;
using TorveVia.Toolkit.Utilities;
using Xunit;

namespace TorveVia.Toolkit.Tests;

public sealed class SupportTests : ToolkitTestBase
{
    [Fact]
    public void LoadFeed_WritesStarterFeedOnFirstUseAndReadsItBack()
    {
        var feed = new PackageRepositoryService().LoadFeed();

        // The first LoadFeed creates the starter feed in the Repository folder and returns its two
        // products in file order.
        Assert.True(File.Exists(Path.Combine(AppData, "TorveViaToolkit", "Repository", "product-feed.json")));
        Assert.Equal(new[] { "bar-timer", "unirenko-advisor" }, feed.Products.Select(p => p.ProductId));
    }

    [Fact]
    public void LoadFeed_WithBrokenFeedFile_ReturnsEmptyFeed()
    {
        // Constructed before the write below, which needs the Repository folder to exist already.
        var repository = new PackageRepositoryService();
        File.WriteAllText(Path.Combine(AppData, "TorveViaToolkit", "Repository", "product-feed.json"), "{ not json");

        // Unparseable JSON gives an empty product list, not an exception.
        Assert.Empty(repository.LoadFeed().Products);
    }

    [Fact]
    public void CreateSupportBundle_HoldsSummaryNewestProductLogAndToolkitLog()
    {
        var productLogs = Path.Combine(NinjaTraderRoot, "TorveVia", "Logs");
        Directory.CreateDirectory(productLogs);
        File.WriteAllText(Path.Combine(productLogs, "TorveVia_TradeCopier_old.log"), "old");
        // Set a day older, so the other log is plainly the newest by write time.
        File.SetLastWriteTimeUtc(Path.Combine(productLogs, "TorveVia_TradeCopier_old.log"), DateTime.UtcNow.AddDays(-1));
        File.WriteAllText(Path.Combine(productLogs, "TorveVia_TradeCopier_new.log"), "new");
        // Writes a toolkit log line with an exception, so the bundle's ToolkitLogs entry holds
        // known text.
        new ToolkitLogger().Error("Support bundle test line.", new InvalidOperationException("inner fault"));

        using var zip = ZipFile.OpenRead(new SupportBundleService().CreateSupportBundle());

        var names = zip.Entries.Select(e => e.FullName).ToList();
        Assert.Contains("DiagnosticSummary.txt", names);
        // Only the newest product log is bundled, under a TradeCopier subfolder.
        Assert.Contains("ProductLogs/TradeCopier/TorveVia_TradeCopier_new.log", names);
        Assert.DoesNotContain("ProductLogs/TradeCopier/TorveVia_TradeCopier_old.log", names);
        using var reader = new StreamReader(Assert.Single(zip.Entries, e => e.FullName.StartsWith("ToolkitLogs/")).Open());
        var log = reader.ReadToEnd();
        Assert.Contains("[ERROR] Support bundle test line.", log);
        Assert.Contains("inner fault", log);
    }

    [Fact]
    public void DeveloperMode_IsOffByDefaultAndSurvivesARestart()
    {
        var settingsService = new ToolkitSettingsService();
        var settings = settingsService.LoadSettings();
        Assert.False(settings.DeveloperModeEnabled);

        settings.DeveloperModeEnabled = true;
        settingsService.SaveSettings(settings);

        Assert.True(new ToolkitSettingsService().LoadSettings().DeveloperModeEnabled);
    }

    [Theory]
    [InlineData("1.10.0", "1.9.0", true)]
    [InlineData("1.9.0", "1.10.0", false)]
    [InlineData("1.0.0", "1.0.0", false)]
    [InlineData("beta", "alpha", true)]
    [InlineData("beta", "BETA", false)]
    public void IsNewerVersion_ComparesVersionsAndFallsBackToDiffers(string available, string installed, bool expected)
    {
        // 1.10.0 beats 1.9.0 numerically. Strings that aren't versions fall back to a
        // case-insensitive "differs" test, so beta against alpha counts as newer but beta against
        // BETA does not.
        Assert.Equal(expected, VersionUtilities.IsNewerVersion(available, installed));
    }
}
