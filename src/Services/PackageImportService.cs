/*
 * Takes a .pspkg or .zip file, extracts it into a new, uniquely named folder under application
 * data, reads package.json from the archive root and checks it before returning the manifest
 * together with the extraction path. ImportPackage hashes the archive first, compares that hash
 * with the manifest's PackageHash when one is given, then calls ValidateManifest for required
 * fields and per-file checks. Every file entry must keep its source inside the extraction folder
 * and its target inside the folder that NinjaTraderPathService returns for its Target;
 * IsWithinFolder enforces both. Nothing is copied to NinjaTrader here, and the extracted folder is
 * kept for the caller to install from.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Utilities;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Imports and validates TorveVia software packages.
///
/// Supported formats:
/// - .pspkg
/// - .zip
///
/// Package structure expected:
/// - package.json
/// - payload folder
///
/// The importer extracts the package into a temporary
/// working folder and validates:
/// - manifest presence
/// - manifest correctness
/// - payload presence
/// - optional hash verification
/// </summary>
public sealed class PackageImportService
{
    /// <summary>
    /// Parent of all extraction folders; each import gets its own subfolder below it.
    /// </summary>
    private readonly string importFolder;
    private readonly ToolkitLogger logger;
    private readonly NinjaTraderPathService pathService;

    public PackageImportService()
    {
        logger = new ToolkitLogger();
        pathService = new NinjaTraderPathService();

        var appData =
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);

        importFolder =
            Path.Combine(
                appData,
                "TorveViaToolkit",
                "ImportedPackages");

        Directory.CreateDirectory(importFolder);
    }

    public ImportedPackageResult ImportPackage(string packagePath)
    {
        if (string.IsNullOrWhiteSpace(packagePath))
        {
            throw new ArgumentException("Package path is empty.");
        }

        if (!File.Exists(packagePath))
        {
            throw new FileNotFoundException(
                "Package file was not found.",
                packagePath);
        }

        var extension =
            Path.GetExtension(packagePath);

        if (!string.Equals(
                extension,
                ".pspkg",
                StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(
                extension,
                ".zip",
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Package must be a .pspkg or .zip file.");
        }

        // The local timestamp plus a GUID (32 hex digits with the N format) makes every extraction
        // folder unique, so importing the same package twice never mixes files. Names take the
        // form yyyyMMdd-HHmmss, a dash, then the GUID.
        var extractFolder =
            Path.Combine(
                importFolder,
                $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}");

        Directory.CreateDirectory(extractFolder);

        // The hash is taken from the archive file itself, before anything is extracted.
        var packageHash =
            FileHashUtilities.ComputeSha256(packagePath);

        logger.Info($"Imported package SHA256 -> {packageHash}");

        ZipFile.ExtractToDirectory(packagePath, extractFolder);

        var manifestPath =
            Path.Combine(
                extractFolder,
                "package.json");

        // Only the archive root is searched, so a manifest nested inside a subfolder is reported
        // as missing.
        if (!File.Exists(manifestPath))
        {
            throw new InvalidOperationException(
                "Package is missing package.json.");
        }

        var manifestJson =
            File.ReadAllText(manifestPath);

        var manifest =
            JsonSerializer.Deserialize<PackageManifest>(
                manifestJson);

        // Deserialize returns null only when the JSON is the literal null. Malformed JSON throws
        // JsonException instead, and that exception propagates to the caller.
        if (manifest == null)
        {
            throw new InvalidOperationException(
                "Package manifest could not be read.");
        }

        // The package hash check is optional: an empty or missing PackageHash skips it. The
        // comparison ignores case because ComputeSha256 yields lowercase hex, while the manifest
        // may hold uppercase.
        if (!string.IsNullOrWhiteSpace(manifest.PackageHash))
        {
            if (!string.Equals(
                    packageHash,
                    manifest.PackageHash,
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Package SHA256 verification failed.");
            }
        }

        ValidateManifest(manifest, extractFolder);

        logger.Info(
            $"Imported package {manifest.ProductName} {manifest.Version} from {packagePath}");

        return new ImportedPackageResult
        {
            Manifest = manifest,
            ExtractedFolderPath = extractFolder
        };
    }

    /// <summary>
    /// Throws on the first problem it finds and returns normally only when every field and every
    /// file entry passes.
    /// </summary>
    private void ValidateManifest(
        PackageManifest manifest,
        string packageFolder)
    {
        if (manifest == null)
        {
            throw new InvalidOperationException(
                "Package manifest is empty.");
        }

        if (string.IsNullOrWhiteSpace(manifest.ProductId))
        {
            throw new InvalidOperationException(
                "Package manifest is missing ProductId.");
        }

        if (string.IsNullOrWhiteSpace(manifest.ProductName))
        {
            throw new InvalidOperationException(
                "Package manifest is missing ProductName.");
        }

        if (string.IsNullOrWhiteSpace(manifest.Version))
        {
            throw new InvalidOperationException(
                "Package manifest is missing Version.");
        }

        if (manifest.Files == null ||
            manifest.Files.Count == 0)
        {
            throw new InvalidOperationException(
                "Package manifest does not list any files.");
        }

        foreach (var file in manifest.Files)
        {
            if (string.IsNullOrWhiteSpace(file.SourcePath))
            {
                throw new InvalidOperationException(
                    "Package manifest contains a file with missing SourcePath.");
            }

            if (string.IsNullOrWhiteSpace(file.TargetPath))
            {
                throw new InvalidOperationException(
                    "Package manifest contains a file with missing TargetPath.");
            }

            // Manifest paths use '/' as the separator, as the builder writes "files/Name".
            // Swapping in the native separator lets Path.Combine build a local path. A rooted
            // SourcePath makes Path.Combine return it unchanged, and the containment check below
            // then rejects it.
            var sourceFilePath =
                Path.Combine(
                    packageFolder,
                    file.SourcePath.Replace(
                        "/",
                        Path.DirectorySeparatorChar.ToString()));

            // Rejects entries such as "../x.cs" or absolute paths, which resolve outside the
            // extraction folder.
            if (!IsWithinFolder(packageFolder, sourceFilePath))
            {
                throw new InvalidOperationException(
                    $"Package file SourcePath points outside the package: {file.SourcePath}");
            }

            var targetFolder =
                pathService.GetTargetFolder(file.Target);

            var targetFilePath =
                Path.Combine(
                    targetFolder,
                    file.TargetPath.Replace(
                        "/",
                        Path.DirectorySeparatorChar.ToString()));

            // The same containment rule applies to the destination. For example, a TargetPath of
            // "../../x.cs" under the indicators folder resolves above it and is rejected.
            if (!IsWithinFolder(targetFolder, targetFilePath))
            {
                throw new InvalidOperationException(
                    $"Package file TargetPath points outside the target folder: {file.TargetPath}");
            }

            // Only required files must be present. A missing optional file that still lists a
            // Sha256 fails the next check, because ComputeSha256 returns an empty string for a
            // missing file.
            if (file.Required &&
                !File.Exists(sourceFilePath))
            {
                throw new InvalidOperationException(
                    $"Required package file is missing: {file.SourcePath}");
            }

            if (!string.IsNullOrWhiteSpace(file.Sha256) &&
                !FileHashUtilities.VerifySha256(
                    sourceFilePath,
                    file.Sha256))
            {
                throw new InvalidOperationException(
                    $"Package file hash validation failed: {file.SourcePath}");
            }
        }
    }

    /// <summary>
    /// Both paths are fully resolved, which collapses ".." segments, and then compared by
    /// case-insensitive prefix. A separator is appended to the base first, so ...\Indicators2\x.cs
    /// does not count as inside ...\Indicators. A path equal to the base itself fails the test.
    /// </summary>
    private static bool IsWithinFolder(string baseFolder, string path)
    {
        var fullBase = Path.GetFullPath(baseFolder);

        if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
        {
            fullBase += Path.DirectorySeparatorChar;
        }

        var fullPath = Path.GetFullPath(path);

        return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }
}
