/*
 * Installs and updates products into per-version folders under the app data Packages root, and
 * deploys their files into NinjaTrader target folders. InstallOrUpdateAsync takes one of two
 * paths. With a DownloadUrl it resolves or downloads a package, checks its SHA-256 if a hash is
 * given, imports it and hands the result to InstallImportedPackageAsync. Without one it deploys a
 * single placeholder indicator file. Both paths build a Packages/<id>/<version> folder with files,
 * logs and backup inside, back up any file they overwrite and validate the deployed files, then
 * write package.json, an install log and a registry record. If a step inside their try block
 * fails, they log it, delete what they deployed and copy matching backups back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services
{
    public sealed class ProductInstallService
    {
        /// <summary>
        /// Root under which each product gets its own sanitized folder; it is not created here but
        /// comes into being when a version folder beneath it is created.
        /// </summary>
        private readonly string packageRootFolder;
        private readonly ToolkitLogger logger;
        private readonly NinjaTraderPathService pathService;
        private readonly InstalledProductRegistryService installedRegistry;
        private readonly PackageImportService importService;
        /// <summary>
        /// Destination for packages fetched over HTTP(S) by ResolveRepositoryPackageAsync, created
        /// up front so the later write needs no existence check.
        /// </summary>
        private readonly string downloadedPackagesFolder;

        public ProductInstallService()
        {
            installedRegistry = new InstalledProductRegistryService();
            logger = new ToolkitLogger();
            pathService = new NinjaTraderPathService();
            importService = new PackageImportService();
            downloadedPackagesFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TorveViaToolkit",
                "DownloadedPackages");
            Directory.CreateDirectory(downloadedPackagesFolder);

            packageRootFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TorveViaToolkit",
                "Packages");
        }

        /// <summary>
        /// Entry point for catalog installs; the product passed in is updated in place, and a null
        /// product returns without doing anything.
        /// </summary>
        public async Task InstallOrUpdateAsync(ProductManifest product)
        {
            if (product == null)
                return;

            // InstallState is set before the environment check, so if that check throws the state
            // stays Installing or Updating; only failures inside the try block below set Failed.
            product.InstallState = product.IsInstalled
                ? ProductInstallState.Updating
                : ProductInstallState.Installing;

            var validation = ValidateInstallEnvironment();
            if (!validation.IsValid)
            {
                logger.Error($"Install validation failed: {validation.Summary}");
                throw new InvalidOperationException(validation.Summary);
            }

            logger.Info($"Starting install/update for {product.Name} {product.Version}");
            // A non-blank DownloadUrl takes the repository path, which does its own bookkeeping,
            // so the rest of this method runs only for products without a package source.
            if (!string.IsNullOrWhiteSpace(product.DownloadUrl))
            {
                await InstallFromRepositoryPackageAsync(product);
                return;
            }

            await Task.Delay(1500);

            // PreviousVersion moves forward only when a different version was installed;
            // reinstalling the same version (compared ignoring case) keeps the earlier value,
            // which ProductRollbackService uses to find the sibling version folder.
            if (!string.IsNullOrWhiteSpace(product.InstalledVersion) &&
                !string.Equals(product.InstalledVersion, product.Version, StringComparison.OrdinalIgnoreCase))
            {
                product.PreviousVersion = product.InstalledVersion;
            }

            // Version goes through CombineWithinFolder, so a value such as "..\x" that would leave
            // the product folder throws here.
            var productFolder = GetSafeProductFolder(product);
            var versionFolder = CombineWithinFolder(productFolder, product.Version);
            var filesFolder = Path.Combine(versionFolder, "files");
            var logsFolder = Path.Combine(versionFolder, "logs");
            var backupFolder = Path.Combine(versionFolder, "backup");

            Directory.CreateDirectory(versionFolder);
            Directory.CreateDirectory(filesFolder);
            Directory.CreateDirectory(logsFolder);
            Directory.CreateDirectory(backupFolder);

            // Starts empty so the catch block can run cleanup and restore without null checks even
            // when deployment throws before returning a list.
            var installedFiles = new List<string>();

            try
            {
                installedFiles = SimulateFileDeployment(product, versionFolder, filesFolder, backupFolder);

                // Deployment counts as failed if nothing was deployed or any deployed file is
                // missing or empty; throwing here routes into the catch block's cleanup.
                if (!ValidateInstalledFiles(installedFiles))
                {
                    logger.Error($"Install validation failed for {product.Name}");
                    throw new InvalidOperationException($"Install validation failed for {product.Name}");
                }

                WritePackageMetadata(product, versionFolder);

                // Product fields change only after the files are validated and package.json is
                // written, so an earlier failure leaves them as they were apart from InstallState
                // and PreviousVersion.
                product.IsInstalled = true;
                product.InstalledVersion = product.Version;
                product.InstalledDate = DateTime.Now;
                product.PackagePath = versionFolder;
                product.InstallState = ProductInstallState.Installed;

                var record = new InstalledProductRecord
                {
                    ProductId = product.Id,
                    ProductName = product.Name,
                    Version = product.Version,
                    Channel = product.Channel,
                    InstalledUtc = DateTime.UtcNow,
                    PackagePath = versionFolder,
                    InstalledFiles = installedFiles
                };

                // The record keeps the deployed file paths that uninstall and rollback later act
                // on.
                installedRegistry.SaveInstalledProduct(record);
                WriteInstallLog(product, logsFolder);

                logger.Info($"Install/update completed for {product.Name} {product.Version}");
            }
            catch (Exception ex)
            {
                // Cleanup runs before restore: deployed files are deleted first, then any backup
                // whose original path is in the list is copied back, so a file that existed before
                // ends up restored while a newly added one ends up absent. The exception is
                // rethrown after InstallState is set to Failed.
                logger.Error($"Install/update failed for {product.Name}: {ex}");
                WriteInstallFailureLog(product, logsFolder, ex);
                CleanupFailedInstallFiles(installedFiles);
                RestoreBackupFiles(backupFolder, installedFiles);
                product.InstallState = ProductInstallState.Failed;
                throw;
            }
        }

        /// <summary>
        /// Resolves the package locally or downloads it, verifies its hash when the catalog gives
        /// one, imports and deploys it through InstallImportedPackageAsync, then copies the result
        /// onto the catalog product.
        /// </summary>
        private async Task InstallFromRepositoryPackageAsync(ProductManifest product)
        {
            logger.Info($"Installing from repository package for {product.Name} {product.Version}");
            var packagePath = await ResolveRepositoryPackageAsync(product);

            // The hash check is skipped when PackageHash is blank; ComputeSha256 yields lowercase
            // hex and the comparison ignores case, so an uppercase hash in the catalog still
            // matches.
            if (!string.IsNullOrWhiteSpace(product.PackageHash))
            {
                var actualHash = ComputeSha256(packagePath);
                if (!string.Equals(actualHash, product.PackageHash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"Package hash verification failed for {product.Name}.");
                }
            }

            if (!string.IsNullOrWhiteSpace(product.InstalledVersion) &&
                !string.Equals(product.InstalledVersion, product.Version, StringComparison.OrdinalIgnoreCase))
            {
                product.PreviousVersion = product.InstalledVersion;
            }

            // ImportPackage supplies the package's own manifest and extracted folder; deployment,
            // logs and the registry record all come from that manifest, not from the catalog
            // entry.
            var importResult = importService.ImportPackage(packagePath);
            await InstallImportedPackageAsync(importResult.Manifest, importResult.ExtractedFolderPath);

            product.IsInstalled = true;
            // InstalledVersion and Channel are taken from the package manifest, so they reflect
            // what was installed even if the catalog's Version differs.
            product.InstalledVersion = importResult.Manifest.Version;
            product.InstalledDate = DateTime.Now;
            product.Channel = importResult.Manifest.Channel;
            // Rebuilds the same Packages/<safe id>/<version> path InstallImportedPackageAsync
            // used, by wrapping the package's ProductId in a throwaway manifest for
            // GetSafeProductFolder.
            product.PackagePath = Path.Combine(
                GetSafeProductFolder(new ProductManifest { Id = importResult.Manifest.ProductId }),
                importResult.Manifest.Version);
            product.InstallState = ProductInstallState.Installed;

            logger.Info($"Repository package install completed for {product.Name} {product.Version}");
        }

        /// <summary>
        /// Resolution order: an existing local file path wins, then an absolute file URI (returned
        /// as its local path without checking that it exists), then an http or https URL, which is
        /// downloaded; anything else throws.
        /// </summary>
        private async Task<string> ResolveRepositoryPackageAsync(ProductManifest product)
        {
            var source = product.DownloadUrl.Trim();
            if (File.Exists(source))
                return source;

            if (Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                if (uri.IsFile)
                    return uri.LocalPath;

                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    // Downloads are named <id>-<version>.pspkg, so fetching the same version again
                    // overwrites the earlier copy.
                    var fileName = $"{product.Id}-{product.Version}.pspkg";
                    var destinationPath = Path.Combine(downloadedPackagesFolder, fileName);

                    using var client = new HttpClient();
                    // The whole package is held in memory before it is written to disk.
                    var bytes = await client.GetByteArrayAsync(uri);
                    await File.WriteAllBytesAsync(destinationPath, bytes);
                    logger.Info($"Downloaded package -> {destinationPath}");
                    return destinationPath;
                }
            }

            throw new InvalidOperationException($"Invalid package URL/path for {product.Name}: {product.DownloadUrl}");
        }

        /// <summary>
        /// Returns the file's SHA-256 as 64 lowercase hex digits: BitConverter gives pairs like
        /// "AB-CD-..." and the dashes are stripped before lowering.
        /// </summary>
        private static string ComputeSha256(string filePath)
        {
            using var stream = File.OpenRead(filePath);
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(stream);
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Deploys the files of an already extracted package; a null manifest returns without doing
        /// anything. Each source path must stay inside importedPackageFolder and each target inside
        /// its resolved target folder. A copy of every file also lands in the version's files
        /// folder, which is where ProductRollbackService later looks for a previous version's
        /// files. If any step throws, it cleans up, restores backups and rethrows.
        /// </summary>
        public async Task InstallImportedPackageAsync(PackageManifest packageManifest, string importedPackageFolder)
        {
            if (packageManifest == null)
                return;

            // Runs the environment check again even when reached from
            // InstallFromRepositoryPackageAsync, which has already run it.
            var validation = ValidateInstallEnvironment();
            if (!validation.IsValid)
            {
                logger.Error($"Install validation failed: {validation.Summary}");
                throw new InvalidOperationException(validation.Summary);
            }

            logger.Info($"Installing imported package {packageManifest.ProductName} {packageManifest.Version}");

            await Task.Delay(500);

            var productFolder = GetSafeProductFolder(new ProductManifest { Id = packageManifest.ProductId });
            var versionFolder = CombineWithinFolder(productFolder, packageManifest.Version);
            var filesFolder = Path.Combine(versionFolder, "files");
            var logsFolder = Path.Combine(versionFolder, "logs");
            var backupFolder = Path.Combine(versionFolder, "backup");

            Directory.CreateDirectory(versionFolder);
            Directory.CreateDirectory(filesFolder);
            Directory.CreateDirectory(logsFolder);
            Directory.CreateDirectory(backupFolder);

            var deployedFiles = new List<string>();

            try
            {
                // An empty Files list leaves deployedFiles empty, which ValidateInstalledFiles
                // rejects, so a package with no files fails.
                foreach (var file in packageManifest.Files)
                {
                    // Manifest paths use '/' and are converted to the platform separator before
                    // being confined to the extracted folder.
                    var sourceFilePath = CombineWithinFolder(
                        importedPackageFolder,
                        file.SourcePath.Replace("/", Path.DirectorySeparatorChar.ToString()));

                    var targetFolder = pathService.GetTargetFolder(file.Target);
                    Directory.CreateDirectory(targetFolder);

                    // TargetPath may contain subfolders but may not climb out of the target
                    // folder.
                    var deployedFilePath = CombineWithinFolder(targetFolder, file.TargetPath);

                    // The backup has to happen before the copy below overwrites the existing file.
                    BackupExistingFileIfNeeded(deployedFilePath, backupFolder);

                    // The files-folder copy is keyed by file name only, so two entries with the
                    // same name in different subfolders share one copy; rollback likewise matches
                    // by name.
                    var backupCopyPath = Path.Combine(filesFolder, Path.GetFileName(file.TargetPath));
                    File.Copy(sourceFilePath, backupCopyPath, true);

                    File.Copy(sourceFilePath, deployedFilePath, true);
                    // A path is recorded only after its copy succeeds, so a file whose copy threw
                    // is neither deleted nor restored by the catch block.
                    deployedFiles.Add(deployedFilePath);

                    logger.Info($"Deployed package file -> {deployedFilePath}");
                }

                if (!ValidateInstalledFiles(deployedFiles))
                {
                    logger.Error($"Install validation failed for {packageManifest.ProductName}");
                    throw new InvalidOperationException($"Install validation failed for {packageManifest.ProductName}");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Imported package install failed for {packageManifest.ProductName}: {ex}");
                // The failure log takes a ProductManifest, so one is built from the package
                // manifest's fields.
                WriteInstallFailureLog(new ProductManifest
                {
                    Id = packageManifest.ProductId,
                    Name = packageManifest.ProductName,
                    Version = packageManifest.Version,
                    Channel = packageManifest.Channel
                }, logsFolder, ex);
                CleanupFailedInstallFiles(deployedFiles);
                RestoreBackupFiles(backupFolder, deployedFiles);
                throw;
            }

            // The metadata written to package.json comes from the package manifest, with Type set
            // to Indicator and Tier set to Free.
            var product = new ProductManifest
            {
                Id = packageManifest.ProductId,
                Name = packageManifest.ProductName,
                Version = packageManifest.Version,
                Channel = packageManifest.Channel,
                Type = ProductType.Indicator,
                Tier = ProductTier.Free,
                IsInstalled = true,
                InstalledVersion = packageManifest.Version,
                InstalledDate = DateTime.Now,
                PackagePath = versionFolder,
                InstallState = ProductInstallState.Installed
            };

            WritePackageMetadata(product, versionFolder);
            WriteInstallLog(product, logsFolder);

            var record = new InstalledProductRecord
            {
                ProductId = packageManifest.ProductId,
                ProductName = packageManifest.ProductName,
                Version = packageManifest.Version,
                Channel = packageManifest.Channel,
                InstalledUtc = DateTime.UtcNow,
                PackagePath = versionFolder,
                InstalledFiles = deployedFiles
            };

            installedRegistry.SaveInstalledProduct(record);

            logger.Info($"Imported package install completed for {packageManifest.ProductName} {packageManifest.Version}");
        }

        /// <summary>
        /// Combines relativePath onto baseFolder and rejects results outside it. Both are made
        /// absolute first, so ".." segments collapse: base C:\Pkg with "..\x" gives C:\x, which
        /// lacks the prefix C:\Pkg\ and throws. An absolute relativePath replaces the base in
        /// Path.Combine and is rejected the same way unless it lies inside. An empty base means the
        /// current directory.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            var baseFull = string.IsNullOrEmpty(baseFolder)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(baseFolder);
            var fullPath = Path.GetFullPath(Path.Combine(baseFull, relativePath));
            // The trailing separator keeps a sibling such as C:\Pkg2 from passing as inside
            // C:\Pkg; it also means a result equal to the base itself, such as an empty
            // relativePath, is rejected when baseFolder has no trailing separator. The prefix
            // check ignores case.
            var basePrefix = Path.EndsInDirectorySeparator(baseFull)
                ? baseFull
                : baseFull + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Package file path '{relativePath}' resolves outside of '{baseFolder}'.");

            return fullPath;
        }

        /// <summary>
        /// Turns the product id into one folder name under packageRootFolder: blank ids become
        /// "UnknownProduct" and each invalid file-name character becomes '_', so on Windows "a/b"
        /// gives folder "a_b"; distinct ids can therefore map to the same folder.
        /// </summary>
        private string GetSafeProductFolder(ProductManifest product)
        {
            var safeId = string.IsNullOrWhiteSpace(product.Id)
                ? "UnknownProduct"
                : product.Id;

            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                safeId = safeId.Replace(invalidChar, '_');
            }

            return Path.Combine(packageRootFolder, safeId);
        }

        /// <summary>
        /// Writes the whole ProductManifest as indented JSON to package.json in the version folder,
        /// replacing any earlier file for that version.
        /// </summary>
        private void WritePackageMetadata(ProductManifest product, string versionFolder)
        {
            var metadataPath = Path.Combine(versionFolder, "package.json");
            var json = JsonSerializer.Serialize(product, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(metadataPath, json);
        }

        /// <summary>
        /// Overwrites install.log in the version's logs folder; the date written is the local time
        /// of writing, not product.InstalledDate.
        /// </summary>
        private void WriteInstallLog(ProductManifest product, string logsFolder)
        {
            var installLogPath = Path.Combine(logsFolder, "install.log");
            var lines = new[]
            {
                "TorveVia Toolkit Install Log",
                "------------------------------",
                $"Product Id: {product.Id}",
                $"Product Name: {product.Name}",
                $"Version: {product.Version}",
                $"Installed Version: {product.InstalledVersion}",
                $"Previous Version: {product.PreviousVersion}",
                $"Channel: {product.Channel}",
                $"Installed Date: {DateTime.Now}",
                $"Package Path: {product.PackagePath}",
                "",
                "Status: Install/update completed successfully."
            };

            File.WriteAllLines(installLogPath, lines);
        }

        /// <summary>
        /// Writes install-error.log with the full exception text, including stack trace and inner
        /// exceptions, replacing any earlier failure log for that version.
        /// </summary>
        private void WriteInstallFailureLog(ProductManifest product, string logsFolder, Exception ex)
        {
            var failureLogPath = Path.Combine(logsFolder, "install-error.log");
            var lines = new[]
            {
                "TorveVia Toolkit Install Failure",
                "-----------------------------------",
                $"Product Id: {product.Id}",
                $"Product Name: {product.Name}",
                $"Version: {product.Version}",
                $"Date: {DateTime.Now}",
                "",
                "Exception:",
                ex.ToString()
            };

            File.WriteAllLines(failureLogPath, lines);
        }

        /// <summary>
        /// Used when a product has no package: writes a one-line TorveVia.&lt;id&gt;.cs into the
        /// files folder and copies it into the NinjaTrader indicators folder, backing up any
        /// existing file first. Returns a one-item list.
        /// </summary>
        private List<string> SimulateFileDeployment(ProductManifest product, string versionFolder, string filesFolder, string backupFolder)
        {
            var installedFiles = new List<string>();
            var ninjaFolder = pathService.GetTargetFolder(PackageFileTarget.NinjaTraderIndicators);
            Directory.CreateDirectory(ninjaFolder);

            var fileName = $"TorveVia.{product.Id}.cs";
            var sourceFilePath = Path.Combine(filesFolder, fileName);
            var deployedFilePath = Path.Combine(ninjaFolder, fileName);

            // The text is non-empty, which ValidateInstalledFiles requires.
            File.WriteAllText(sourceFilePath, $"// Simulated package file for {product.Name}");

            BackupExistingFileIfNeeded(deployedFilePath, backupFolder);

            File.Copy(sourceFilePath, deployedFilePath, true);
            installedFiles.Add(deployedFilePath);

            logger.Info($"Deployed simulated file -> {deployedFilePath}");

            return installedFiles;
        }

        /// <summary>
        /// Copies an existing target file into backupFolder before it is overwritten; nothing
        /// happens if the target does not exist. The name is a local yyyyMMdd-HHmmss stamp, a
        /// hyphen, then the full path escaped by Uri.EscapeDataString (C:\x\a.cs becomes
        /// C%3A%5Cx%5Ca.cs), so the whole path fits in one file name and RestoreBackupFiles can
        /// recover it. Two backups of the same path within one second share a name, and the later
        /// one wins.
        /// </summary>
        private void BackupExistingFileIfNeeded(string deployedFilePath, string backupFolder)
        {
            if (!File.Exists(deployedFilePath))
                return;

            Directory.CreateDirectory(backupFolder);

            var encodedOriginalPath = Uri.EscapeDataString(deployedFilePath);

            var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var backupFilePath = Path.Combine(backupFolder, $"{timestamp}-{encodedOriginalPath}");

            File.Copy(deployedFilePath, backupFilePath, true);
            logger.Info($"Backed up existing file -> {backupFilePath}");
        }

        /// <summary>
        /// Copies backups back to their original paths, but only for paths in replacedFiles (exact,
        /// case-sensitive match), so backups of other files in the folder are ignored. A failure on
        /// one backup is logged and the loop goes on.
        /// </summary>
        private void RestoreBackupFiles(string backupFolder, List<string> replacedFiles)
        {
            if (string.IsNullOrWhiteSpace(backupFolder))
                return;

            if (!Directory.Exists(backupFolder))
                return;

            // Oldest first, so the newest backup of a file is the one left in place.
            foreach (var backupFile in Directory.GetFiles(backupFolder, "*.*", SearchOption.TopDirectoryOnly).Order(StringComparer.Ordinal))
            {
                try
                {
                    var fileName = Path.GetFileName(backupFile);
                    // The stamp has exactly one hyphen, so the second hyphen marks where the
                    // escaped path begins; EscapeDataString leaves hyphens in the path unescaped,
                    // but they come after this point and do not matter. Names with no second
                    // hyphen, or nothing after it, are skipped.
                    var separatorIndex = fileName.IndexOf('-', fileName.IndexOf('-') + 1);

                    if (separatorIndex < 0 || separatorIndex >= fileName.Length - 1)
                        continue;

                    var encodedOriginalPath = fileName.Substring(separatorIndex + 1);
                    var originalPath = Uri.UnescapeDataString(encodedOriginalPath);

                    if (!replacedFiles.Contains(originalPath))
                        continue;

                    // Recreates the original folder in case it has been removed since the backup.
                    Directory.CreateDirectory(Path.GetDirectoryName(originalPath)!);
                    File.Copy(backupFile, originalPath, true);

                    logger.Info($"Restored backup file -> {originalPath}");
                }
                catch (Exception restoreEx)
                {
                    logger.Error($"Failed to restore backup file {backupFile}: {restoreEx}");
                }
            }
        }

        /// <summary>
        /// Deletes each listed file that still exists, logging and continuing past any file that
        /// cannot be deleted; a null list does nothing.
        /// </summary>
        private void CleanupFailedInstallFiles(List<string> installedFiles)
        {
            if (installedFiles == null)
                return;

            foreach (var file in installedFiles)
            {
                try
                {
                    if (!File.Exists(file))
                        continue;

                    File.Delete(file);
                    logger.Info($"Cleaned up failed install file -> {file}");
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to cleanup file {file}: {ex}");
                }
            }
        }

        /// <summary>
        /// Returns true only when the list is non-empty and each path exists with a length above
        /// zero; the first missing or empty file returns false.
        /// </summary>
        private bool ValidateInstalledFiles(List<string> installedFiles)
        {
            if (installedFiles == null || installedFiles.Count == 0)
                return false;

            foreach (var file in installedFiles)
            {
                if (!File.Exists(file))
                    return false;

                var info = new FileInfo(file);
                if (info.Length <= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds an error and returns early only when the NinjaTrader 8 folder under Documents is
        /// missing; a missing indicators folder gets a warning instead, and the deploy steps create
        /// that folder anyway.
        /// </summary>
        private InstallValidationResult ValidateInstallEnvironment()
        {
            var result = new InstallValidationResult();

            var ninjaDocs = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "NinjaTrader 8");

            if (!Directory.Exists(ninjaDocs))
            {
                result.AddError("NinjaTrader 8 installation folder was not found.");
                return result;
            }

            var indicatorsFolder = pathService.GetTargetFolder(PackageFileTarget.NinjaTraderIndicators);
            if (!Directory.Exists(indicatorsFolder))
            {
                result.AddWarning("NinjaTrader Indicators folder was not found.");
            }

            return result;
        }
    }
}
