/*
 * Checks the .pspkg round trip. PackageBuilderService zips the source files under files/ with a
 * package.json that lists each file and its lowercase hex SHA-256, and PackageImportService
 * extracts and validates the result. The rejection theory starts from a good package and breaks
 * one thing at a time, so each expected message ties to a single import check.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;
using Xunit;

namespace TorveVia.Toolkit.Tests;

public sealed class PackageTests : ToolkitTestBase
{
    [Fact]
    public void BuildPackage_WritesPspkgWhoseManifestListsEachFileWithItsHash()
    {
        var source = WriteSource("BarTimer.cs", "// bar timer");

        var packagePath = BuildPackage("bar-timer", "1.2.0", source);

        // Package names follow id-version.pspkg, here bar-timer-1.2.0.pspkg.
        Assert.Equal("bar-timer-1.2.0.pspkg", Path.GetFileName(packagePath));
        using var zip = ZipFile.OpenRead(packagePath);
        using var reader = new StreamReader(zip.GetEntry("package.json")!.Open());
        var manifest = JsonSerializer.Deserialize<PackageManifest>(reader.ReadToEnd())!;
        var file = Assert.Single(manifest.Files);
        Assert.Equal("files/BarTimer.cs", file.SourcePath);
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(source))), file.Sha256);
        Assert.NotNull(zip.GetEntry("files/BarTimer.cs"));
    }

    [Fact]
    public void BuildPackage_WithoutSourceFiles_Throws()
    {
        var product = new ProductManifest { Id = "bar-timer", Name = "Bar Timer", Version = "1.0.0" };

        // An empty source list is refused.
        Assert.Throws<InvalidOperationException>(
            () => new PackageBuilderService().BuildPackage(product, new List<string>(), Home));
    }

    [Fact]
    public void BuildPackage_SendsEachFileToTheFolderOfItsKind()
    {
        var product = new ProductManifest { Id = "trade-copier", Name = "Trade Copier", Version = "1.0.0", Type = ProductType.Strategy };
        var sources = new List<string> { WriteSource("TradeCopier.cs", "// strategy"), WriteSource("TradeCopier.xml", "<template />") };

        var packagePath = new PackageBuilderService().BuildPackage(product, sources, Home);

        var files = new PackageImportService().ImportPackage(packagePath).Manifest.Files;
        // For a Strategy product the .cs file goes to Strategies and the .xml file to Templates,
        // in source order.
        Assert.Equal(new[] { PackageFileTarget.NinjaTraderStrategies, PackageFileTarget.NinjaTraderTemplates }, files.Select(f => f.Target));
    }

    [Fact]
    public void BuildPackage_WithTwoSourceFilesOfTheSameName_Throws()
    {
        var first = WriteSource("BarTimer.cs", "// first");
        // The files sit in different folders but share a name, so both would map to
        // files/BarTimer.cs in the package.
        var second = WriteSource(Path.Combine("other", "BarTimer.cs"), "// second");

        var error = Assert.Throws<InvalidOperationException>(() => BuildPackage("bar-timer", "1.2.0", first, second));

        // The message names the clashing file.
        Assert.Contains("BarTimer.cs", error.Message);
    }

    [Fact]
    public void ImportPackage_ReadsBackTheBuiltPackage()
    {
        var packagePath = BuildPackage("bar-timer", "1.2.0", WriteSource("BarTimer.cs", "// bar timer"));

        var result = new PackageImportService().ImportPackage(packagePath);

        Assert.Equal("bar-timer", result.Manifest.ProductId);
        Assert.Equal("1.2.0", result.Manifest.Version);
        Assert.Equal("BarTimer.cs", Assert.Single(result.Manifest.Files).TargetPath);
        // ExtractedFolderPath mirrors the package layout, so the payload lies under its files
        // subfolder.
        Assert.Equal("// bar timer", File.ReadAllText(Path.Combine(result.ExtractedFolderPath, "files", "BarTimer.cs")));
    }

    [Theory]
    [InlineData("wrong extension", "must be a .pspkg or .zip")]
    [InlineData("no manifest", "missing package.json")]
    [InlineData("source outside", "SourcePath points outside")]
    [InlineData("target outside", "TargetPath points outside")]
    [InlineData("required file missing", "Required package file is missing")]
    [InlineData("file hash differs", "hash validation failed")]
    [InlineData("package hash differs", "SHA256 verification failed")]
    public void ImportPackage_RejectsBadPackage(string defect, string expectedMessage)
    {
        var packagePath = BuildPackage("bar-timer", "1.2.0", WriteSource("BarTimer.cs", "// bar timer"));

        switch (defect)
        {
            case "wrong extension":
                // Arguments are evaluated left to right: the old path is read as the source before
                // packagePath is reassigned to the .txt path, which import then receives.
                File.Move(packagePath, packagePath = Path.ChangeExtension(packagePath, ".txt"));
                break;
            case "no manifest":
                // A null edit deletes package.json and writes no replacement.
                EditManifest(packagePath, null);
                break;
            case "source outside":
                // SourcePath is relative to the package root, as files/BarTimer.cs is, so one
                // parent step leaves it.
                EditManifest(packagePath, m => m.Files[0].SourcePath = "../BarTimer.cs");
                break;
            case "target outside":
                // TargetPath is relative to the deploy folder; two parent steps leave it.
                EditManifest(packagePath, m => m.Files[0].TargetPath = "../../BarTimer.cs");
                break;
            case "required file missing":
                // Required stays true but the named entry is not in the zip.
                EditManifest(packagePath, m => m.Files[0].SourcePath = "files/Missing.cs");
                break;
            case "file hash differs":
                EditManifest(packagePath, m => m.Files[0].Sha256 = new string('0', 64));
                break;
            case "package hash differs":
                // Only the manifest's PackageHash changes; the files and their own hashes stay
                // valid.
                EditManifest(packagePath, m => m.PackageHash = new string('0', 64));
                break;
        }

        var error = Assert.Throws<InvalidOperationException>(() => new PackageImportService().ImportPackage(packagePath));
        // Contains rather than Equal, so only each message's distinguishing phrase is fixed.
        Assert.Contains(expectedMessage, error.Message);
    }
}
