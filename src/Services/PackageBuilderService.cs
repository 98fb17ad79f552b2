/*
 * Builds a package by staging the given source files in a fresh "<Id>-<Version>" folder under the
 * output folder, writing package.json beside a files subfolder, then zipping that folder into
 * "<Id>-<Version>.pspkg". Each copied file gets a manifest entry with its install target, its path
 * inside the package, its file name and its SHA-256. The staging folder is left on disk after
 * zipping. The hash of the finished package is only logged and is never written into the manifest,
 * because the manifest is itself inside the archive being hashed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Utilities;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Creates a .pspkg package from product source files.
///
/// Output:
/// - extracted package folder
/// - package.json manifest
/// - .pspkg zip file
/// </summary>
public sealed class PackageBuilderService
{
    private readonly ToolkitLogger logger;

    public PackageBuilderService()
    {
        logger = new ToolkitLogger();
    }

    public string BuildPackage(
        ProductManifest product,
        List<string> sourceFiles,
        string outputFolder)
    {
        if (product == null)
        {
            throw new InvalidOperationException("Product is null.");
        }

        if (sourceFiles == null ||
            sourceFiles.Count == 0)
        {
            throw new InvalidOperationException("No source files supplied.");
        }

        // CreateDirectory also creates any missing parent folders and does nothing if the folder
        // exists.
        Directory.CreateDirectory(outputFolder);

        var packageFolder =
            Path.Combine(
                outputFolder,
                $"{product.Id}-{product.Version}");

        // A previous build of the same id and version is deleted recursively, so its files cannot
        // leak into the new package.
        if (Directory.Exists(packageFolder))
        {
            Directory.Delete(packageFolder, true);
        }

        Directory.CreateDirectory(packageFolder);

        var filesFolder =
            Path.Combine(
                packageFolder,
                "files");

        Directory.CreateDirectory(filesFolder);

        var manifest =
            new PackageManifest
            {
                ProductId = product.Id,
                ProductName = product.Name,
                Version = product.Version,
                Channel = product.Channel
            };

        /*
         * Copy supplied input files into the package payload.
         */
        foreach (var sourceFile in sourceFiles)
        {
            // Paths that no longer exist are skipped without error, so the manifest lists only the
            // files that were actually copied.
            if (!File.Exists(sourceFile))
            {
                continue;
            }

            var fileName =
                Path.GetFileName(sourceFile);

            var destinationFile =
                Path.Combine(
                    filesFolder,
                    fileName);

            if (File.Exists(destinationFile))
            {
                throw new InvalidOperationException($"Two source files are named {fileName}.");
            }

            File.Copy(
                sourceFile,
                destinationFile,
                true);

            // The target is chosen per file. Any .xml file (case-insensitive) goes to templates.
            // Other files follow the product type: Strategy goes to strategies, AddOn to add-ons,
            // and every other type to indicators. For example, in a Strategy product Bar.cs
            // targets the strategies folder and Bar.xml the templates folder.
            manifest.Files.Add(
                new PackageFileManifest
                {
                    Target =
                        string.Equals(Path.GetExtension(fileName), ".xml", StringComparison.OrdinalIgnoreCase)
                            ? PackageFileTarget.NinjaTraderTemplates
                            : product.Type switch
                            {
                                ProductType.Strategy => PackageFileTarget.NinjaTraderStrategies,
                                ProductType.AddOn => PackageFileTarget.NinjaTraderAddOns,
                                _ => PackageFileTarget.NinjaTraderIndicators
                            },

                    SourcePath =
                        $"files/{fileName}",

                    TargetPath =
                        fileName,

                    Sha256 =
                        FileHashUtilities.ComputeSha256(sourceFile)
                });
        }

        /*
         * Write manifest.
         */
        var manifestPath =
            Path.Combine(
                packageFolder,
                "package.json");

        var manifestJson =
            JsonSerializer.Serialize(
                manifest,
                new JsonSerializerOptions
                {
                    WriteIndented = true
                });

        File.WriteAllText(
            manifestPath,
            manifestJson);

        /*
         * Create PSPKG.
         */
        var packagePath =
            Path.Combine(
                outputFolder,
                $"{product.Id}-{product.Version}.pspkg");

        // ZipFile.CreateFromDirectory throws if the destination file exists, so an older .pspkg
        // with the same name is removed first.
        if (File.Exists(packagePath))
        {
            File.Delete(packagePath);
        }

        // Only the folder's contents are zipped, not the folder itself, so package.json sits at
        // the archive root, where the importer looks for it.
        ZipFile.CreateFromDirectory(
            packageFolder,
            packagePath);

        var packageHash =
            FileHashUtilities.ComputeSha256(packagePath);

        logger.Info($"Built package -> {packagePath}");
        logger.Info($"Package SHA256 -> {packageHash}");

        return packagePath;
    }
}
