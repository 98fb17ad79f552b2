/*
 * Runs install, update, uninstall and rollback end to end through the real services, inside the
 * private HOME that ToolkitTestBase sets up. Packages are built with PackageBuilderService,
 * sometimes altered with EditManifest, and then either imported and installed directly or reached
 * through a catalog product's DownloadUrl. That URL may be a local path or an HTTP address served
 * on loopback. Each test checks both the files deployed under the NinjaTrader folders and the
 * record InstalledProductRegistryService saves, and the failure tests check that neither is left
 * behind.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;
using Xunit;

namespace TorveVia.Toolkit.Tests;

public sealed class InstallTests : ToolkitTestBase
{
    [Fact]
    public async Task InstallImportedPackage_DeploysEachFileToItsTargetFolderAndSavesRecord()
    {
        // Only the NinjaTrader root is made; the install itself must create bin/Custom/Indicators
        // and Strategies, since the assertions read files there.
        Directory.CreateDirectory(NinjaTraderRoot);
        var packagePath = BuildPackage("bar-timer", "1.2.0", WriteSource("BarTimer.cs", "// indicator"), WriteSource("BarTimerStrategy.cs", "// strategy"));
        // Files[1] is the second source file; retargeting it makes the two files land in different
        // folders.
        EditManifest(packagePath, m => m.Files[1].Target = PackageFileTarget.NinjaTraderStrategies);
        var imported = new PackageImportService().ImportPackage(packagePath);

        await new ProductInstallService().InstallImportedPackageAsync(imported.Manifest, imported.ExtractedFolderPath);

        var indicator = Path.Combine(IndicatorsFolder, "BarTimer.cs");
        var strategy = Path.Combine(NinjaTraderRoot, "bin", "Custom", "Strategies", "BarTimerStrategy.cs");
        Assert.Equal("// indicator", File.ReadAllText(indicator));
        Assert.Equal("// strategy", File.ReadAllText(strategy));
        var record = new InstalledProductRegistryService().LoadInstalledProduct("bar-timer")!;
        Assert.Equal("1.2.0", record.Version);
        // InstalledFiles holds full deployed paths in the manifest's file order.
        Assert.Equal(new[] { indicator, strategy }, record.InstalledFiles);
    }

    [Fact]
    public async Task InstallImportedPackage_WithoutNinjaTraderFolder_StopsWithValidationMessage()
    {
        // NinjaTraderRoot is not created here, so the install has no NinjaTrader folder to deploy
        // into.
        var imported = new PackageImportService().ImportPackage(BuildPackage("bar-timer", "1.2.0", WriteSource("BarTimer.cs", "// bar timer")));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(
            () => new ProductInstallService().InstallImportedPackageAsync(imported.Manifest, imported.ExtractedFolderPath));

        Assert.Equal("NinjaTrader 8 installation folder was not found.", error.Message);
        // The refused install must leave no saved record.
        Assert.False(new InstalledProductRegistryService().IsProductInstalled("bar-timer"));
    }

    [Fact]
    public async Task InstallImportedPackage_WithVersionLeavingThePackagesFolder_StopsBeforeWriting()
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        var packagePath = BuildPackage("bar-timer", "1.2.0", WriteSource("BarTimer.cs", "// bar timer"));
        // The version now carries parent-directory segments.
        EditManifest(packagePath, m => m.Version = "../../Escaped");
        var imported = new PackageImportService().ImportPackage(packagePath);

        await Assert.ThrowsAsync<InvalidOperationException>(
            () => new ProductInstallService().InstallImportedPackageAsync(imported.Manifest, imported.ExtractedFolderPath));

        // Nothing named by the escaping version may be created, and no file may be deployed.
        Assert.False(Directory.Exists(Path.Combine(AppData, "TorveViaToolkit", "Escaped")));
        Assert.False(File.Exists(Path.Combine(IndicatorsFolder, "BarTimer.cs")));
    }

    [Fact]
    public async Task InstallImportedPackage_ThatFails_PutsBackTheFileItReplaced()
    {
        // An older Bar_Timer.cs sits where the package's first file will be deployed.
        var existing = Path.Combine(IndicatorsFolder, "Bar_Timer.cs");
        Directory.CreateDirectory(IndicatorsFolder);
        File.WriteAllText(existing, "// installed before");
        var packagePath = BuildPackage("bar-timer", "1.2.0", WriteSource("Bar_Timer.cs", "// bar timer"), WriteSource("Extra.cs", "// extra"));
        // The second file becomes an optional one whose source is not in the package. Required =
        // false lets import accept it, so the failure appears during install as
        // FileNotFoundException, after the first file has replaced the existing one.
        EditManifest(packagePath, m => m.Files[1] = new PackageFileManifest { SourcePath = "files/Gone.cs", TargetPath = "Gone.cs", Required = false });
        var imported = new PackageImportService().ImportPackage(packagePath);

        await Assert.ThrowsAsync<FileNotFoundException>(
            () => new ProductInstallService().InstallImportedPackageAsync(imported.Manifest, imported.ExtractedFolderPath));

        // The failed install must restore the replaced file's earlier content.
        Assert.Equal("// installed before", File.ReadAllText(existing));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task InstallOrUpdate_InstallsThePackageTheFeedNames(bool overHttp)
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        var packagePath = BuildPackage("bar-timer", "1.1.0", WriteSource("BarTimer.cs", "// bar timer 1.1.0"));
        var product = CatalogProduct("bar-timer");
        product.Version = "1.1.0";
        product.DownloadUrl = packagePath;
        // The expected hash is the lowercase hex SHA-256 of the whole .pspkg file, the same format
        // the builder writes for each file.
        product.PackageHash = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(packagePath)));
        // Declared in both cases so it is disposed at the end of the test; it is never started
        // when overHttp is false.
        using var server = new HttpListener();
        if (overHttp)
        {
            // With overHttp the same bytes come from a loopback server, so both download paths
            // must give the same install.
            product.DownloadUrl = Serve(server, File.ReadAllBytes(packagePath));
        }

        await new ProductInstallService().InstallOrUpdateAsync(product);

        Assert.Equal("1.1.0", product.InstalledVersion);
        Assert.Equal(ProductInstallState.Installed, product.InstallState);
        Assert.Equal("// bar timer 1.1.0", File.ReadAllText(Path.Combine(IndicatorsFolder, "BarTimer.cs")));
        Assert.Equal("1.1.0", new InstalledProductRegistryService().LoadInstalledProduct("bar-timer")!.Version);
    }

    [Fact]
    public async Task InstallOrUpdate_WithWrongPackageHash_Stops()
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        var product = CatalogProduct("bar-timer");
        product.DownloadUrl = BuildPackage("bar-timer", "1.0.0", WriteSource("BarTimer.cs", "// bar timer"));
        product.PackageHash = new string('0', 64);

        await Assert.ThrowsAsync<InvalidOperationException>(() => new ProductInstallService().InstallOrUpdateAsync(product));

        // A hash mismatch must stop the install before any file is deployed or any record is
        // saved.
        Assert.False(File.Exists(Path.Combine(IndicatorsFolder, "BarTimer.cs")));
        Assert.False(new InstalledProductRegistryService().IsProductInstalled("bar-timer"));
    }

    [Fact]
    public async Task InstallOrUpdate_WithoutDownloadUrl_DeploysPlaceholderAndSavesRecord()
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        // This catalog entry is installed as it comes, which the test expects to deploy a
        // placeholder: the record must list exactly one file, and that file must exist.
        var product = CatalogProduct("bar-timer");

        await new ProductInstallService().InstallOrUpdateAsync(product);

        var record = new InstalledProductRegistryService().LoadInstalledProduct("bar-timer")!;
        Assert.Equal(product.Version, record.Version);
        Assert.True(File.Exists(Assert.Single(record.InstalledFiles)));
        Assert.True(product.IsInstalled);
    }

    [Fact]
    public async Task Uninstall_RemovesDeployedFilesAndRecord()
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        var imported = new PackageImportService().ImportPackage(BuildPackage("bar-timer", "1.0.0", WriteSource("BarTimer.cs", "// bar timer")));
        await new ProductInstallService().InstallImportedPackageAsync(imported.Manifest, imported.ExtractedFolderPath);

        new ProductUninstallService().UninstallProduct("bar-timer");

        Assert.False(File.Exists(Path.Combine(IndicatorsFolder, "BarTimer.cs")));
        Assert.False(new InstalledProductRegistryService().IsProductInstalled("bar-timer"));
    }

    [Fact]
    public async Task Rollback_AfterUpdate_RestoresThePreviousVersion()
    {
        Directory.CreateDirectory(NinjaTraderRoot);
        var product = CatalogProduct("bar-timer");
        var installService = new ProductInstallService();
        // The first install deploys the placeholder for the catalog version, which the later
        // PreviousVersion check shows is 1.0.0.
        await installService.InstallOrUpdateAsync(product);
        var deployedFile = Assert.Single(new InstalledProductRegistryService().LoadInstalledProduct("bar-timer")!.InstalledFiles);
        var firstContent = File.ReadAllText(deployedFile);
        product.Version = "1.1.0";
        // The 1.1.0 package reuses the placeholder's file name, so the update overwrites the same
        // deployed file.
        product.DownloadUrl = BuildPackage("bar-timer", "1.1.0", WriteSource(Path.GetFileName(deployedFile), "// bar timer 1.1.0"));
        await installService.InstallOrUpdateAsync(product);
        Assert.Equal("1.0.0", product.PreviousVersion);

        // Rollback must restore the first content and the 1.0.0 record and version, and must clear
        // PreviousVersion.
        new ProductRollbackService().Rollback(product);

        Assert.Equal(firstContent, File.ReadAllText(deployedFile));
        Assert.Equal("1.0.0", new InstalledProductRegistryService().LoadInstalledProduct("bar-timer")!.Version);
        Assert.Equal("1.0.0", product.InstalledVersion);
        Assert.Empty(product.PreviousVersion);
    }

    /// <summary>
    /// Single throws unless the catalog holds exactly one product with this id.
    /// </summary>
    private static ProductManifest CatalogProduct(string id)
    {
        return new ProductRegistryService().GetProducts().Single(p => p.Id == id);
    }

    /// <summary>
    /// Serves the bytes once on a free port of 127.0.0.1 and returns the URL.
    /// </summary>
    private static string Serve(HttpListener server, byte[] body)
    {
        // Binding port 0 lets the OS pick a free port; the probe is stopped so that HttpListener
        // can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        // A prefix must end in a slash; a request for any path below it, such as the returned
        // .pspkg name, is routed to this listener.
        server.Prefixes.Add(url);
        server.Start();
        // Runs in the background and answers only the first request, writing the bytes while the
        // awaited install downloads them.
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        return url + "bar-timer.pspkg";
    }
}
