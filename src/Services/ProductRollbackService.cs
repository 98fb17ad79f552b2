/*
 * Rolls a product back to the version it had before its last update. The previous version's folder
 * is found as a sibling of the registry record's PackagePath, so it depends on the
 * Packages/<id>/<version> layout and on PreviousVersion set during an update. Rollback first
 * copies the current files aside, then overwrites each recorded file with a same-named file from
 * the previous version's files folder, and finally updates both the registry record and the
 * product.
 */
using System;
using System.IO;
using System.Linq;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services
{
    public sealed class ProductRollbackService
    {
        private readonly InstalledProductRegistryService installedRegistry;

        public ProductRollbackService()
        {
            installedRegistry = new InstalledProductRegistryService();
        }

        /// <summary>
        /// Each condition must hold: product installed, PreviousVersion set, a registry record
        /// present and the previous version's folder on disk.
        /// </summary>
        public bool CanRollback(ProductManifest product)
        {
            if (product == null)
                return false;

            if (!product.IsInstalled)
                return false;

            if (string.IsNullOrWhiteSpace(product.PreviousVersion))
                return false;

            var record = installedRegistry.LoadInstalledProduct(product.Id);
            if (record == null)
                return false;

            // For PackagePath ...\Packages\market-pulse\1.0.0 with PreviousVersion 0.9.0 this
            // checks ...\Packages\market-pulse\0.9.0.
            var previousPackageFolder = GetPreviousPackageFolder(record, product.PreviousVersion);
            return Directory.Exists(previousPackageFolder);
        }

        public void Rollback(ProductManifest product)
        {
            if (!CanRollback(product))
                throw new InvalidOperationException("Rollback is not available for this product.");

            // The record is loaded again because CanRollback does not hand back the one it loaded.
            var record = installedRegistry.LoadInstalledProduct(product.Id);
            if (record == null)
                throw new InvalidOperationException("Installed product record was not found.");

            var previousVersion = product.PreviousVersion;
            var previousPackageFolder = GetPreviousPackageFolder(record, previousVersion);
            var previousFilesFolder = Path.Combine(previousPackageFolder, "files");

            if (!Directory.Exists(previousFilesFolder))
                throw new DirectoryNotFoundException("Previous package files folder was not found.");

            // The backup must come before the restore, which overwrites the same paths.
            BackupCurrentInstalledFiles(record);
            RestorePreviousFiles(record, previousFilesFolder);

            // InstalledFiles is kept as is; the same paths now hold the previous version's files.
            record.Version = previousVersion;
            record.InstalledUtc = DateTime.UtcNow;
            record.PackagePath = previousPackageFolder;
            installedRegistry.SaveInstalledProduct(record);

            product.InstalledVersion = previousVersion;
            // Clearing PreviousVersion makes CanRollback false until a later update sets it again.
            product.PreviousVersion = string.Empty;
            product.PackagePath = previousPackageFolder;
            product.InstalledDate = DateTime.Now;
            product.IsInstalled = true;
        }

        /// <summary>
        /// Returns an empty string when PackagePath has no parent; Directory.Exists on that is
        /// false, so CanRollback then reports false.
        /// </summary>
        private static string GetPreviousPackageFolder(InstalledProductRecord record, string previousVersion)
        {
            var productFolder = Directory.GetParent(record.PackagePath);
            if (productFolder == null)
                return string.Empty;

            return Path.Combine(productFolder.FullName, previousVersion);
        }

        /// <summary>
        /// Backups go under the current version folder in rollback-backup/&lt;local
        /// yyyyMMdd-HHmmss&gt;, flattened to file names, so same-named files from different folders
        /// overwrite each other there. Files already missing are skipped.
        /// </summary>
        private static void BackupCurrentInstalledFiles(InstalledProductRecord record)
        {
            var backupRoot = Path.Combine(
                record.PackagePath,
                "rollback-backup",
                DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            Directory.CreateDirectory(backupRoot);

            foreach (var installedFile in record.InstalledFiles)
            {
                if (!File.Exists(installedFile))
                    continue;

                var fileName = Path.GetFileName(installedFile);
                var backupPath = Path.Combine(backupRoot, fileName);

                File.Copy(installedFile, backupPath, true);
            }
        }

        /// <summary>
        /// For each recorded path, takes the first file with the same name anywhere under the
        /// previous files folder; if none is found the current file is left as it is.
        /// </summary>
        private static void RestorePreviousFiles(InstalledProductRecord record, string previousFilesFolder)
        {
            foreach (var installedFilePath in record.InstalledFiles)
            {
                var fileName = Path.GetFileName(installedFilePath);
                var previousFile = Directory.GetFiles(previousFilesFolder, fileName, SearchOption.AllDirectories)
                    .FirstOrDefault();

                if (string.IsNullOrWhiteSpace(previousFile))
                    continue;

                Directory.CreateDirectory(Path.GetDirectoryName(installedFilePath)!);
                File.Copy(previousFile, installedFilePath, true);
            }
        }
    }
}
