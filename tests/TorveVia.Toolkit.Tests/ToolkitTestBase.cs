/*
 * Gives each test a throwaway HOME under the temp folder and clears XDG_CONFIG_HOME. On Unix, .NET
 * then resolves the application-data folder to HOME/.config, so services write inside the test
 * folder. Helpers write source files, build packages into HOME/packages and rewrite a built
 * package's manifest. Dispose restores both variables and deletes the folder.
 */
using System.IO.Compression;
using System.Text.Json;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;
using Xunit;

// HOME is process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorveVia.Toolkit.Tests;

/// <summary>
/// Gives each test a HOME of its own with Documents and .config (AppData) in it.
/// </summary>
public abstract class ToolkitTestBase : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the values from before the
    /// test changed them.
    /// </summary>
    private readonly string? originalHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string? originalConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    /// <summary>
    /// xUnit creates one instance per test, so each test gets a new GUID folder and sees no other
    /// test's files.
    /// </summary>
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "toolkit-tests-" + Guid.NewGuid().ToString("N"));

    protected ToolkitTestBase()
    {
        Directory.CreateDirectory(Documents);
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("HOME", Home);
        // Cleared so the application-data folder falls back to HOME/.config.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
    }

    protected string Documents => Path.Combine(Home, "Documents");

    protected string AppData => Path.Combine(Home, ".config");

    protected string NinjaTraderRoot => Path.Combine(Documents, "NinjaTrader 8");

    protected string IndicatorsFolder => Path.Combine(NinjaTraderRoot, "bin", "Custom", "Indicators");

    protected string WriteSource(string fileName, string content)
    {
        var path = Path.Combine(Home, "source", fileName);
        // fileName may include a subfolder, as in the duplicate-name test.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    protected string BuildPackage(string id, string version, params string[] sourceFiles)
    {
        var product = new ProductManifest { Id = id, Name = id, Version = version };
        return new PackageBuilderService().BuildPackage(product, sourceFiles.ToList(), Path.Combine(Home, "packages"));
    }

    /// <summary>
    /// Changes the package.json inside a built package, or deletes it when edit is null.
    /// </summary>
    protected static void EditManifest(string packagePath, Action<PackageManifest>? edit)
    {
        // Update mode allows reading, deleting and adding entries; disposing the archive writes
        // the changes back to the file.
        using var zip = ZipFile.Open(packagePath, ZipArchiveMode.Update);
        var entry = zip.GetEntry("package.json")!;
        PackageManifest manifest;
        // The entry's stream is closed before Delete, which fails while the entry is still open.
        using (var reader = new StreamReader(entry.Open()))
        {
            manifest = JsonSerializer.Deserialize<PackageManifest>(reader.ReadToEnd())!;
        }

        entry.Delete();
        if (edit == null)
        {
            return;
        }

        edit(manifest);
        using var writer = new StreamWriter(zip.CreateEntry("package.json").Open());
        // Serialized with default options, so the new package.json is compact and keeps the
        // model's property names.
        writer.Write(JsonSerializer.Serialize(manifest));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", originalHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", originalConfigHome);
        // Recursively deletes the whole test HOME, including built packages, settings, logs and
        // deployed NinjaTrader files.
        Directory.Delete(Home, true);
    }
}
