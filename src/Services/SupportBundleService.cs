/*
 * Builds a diagnostics zip in the app data SupportBundles folder from a text summary and selected
 * log files. CreateSupportBundle adds the summary and the newest log of each of three products
 * from the TorveVia Logs folder under NinjaTrader 8. It also adds the newest chart trader log from
 * a folder named in a pointer file, and up to five of the newest Signal Panel logs and five of the
 * newest toolkit logs. Missing folders and files are skipped, and errors while adding a file are
 * ignored, so a bundle is still produced from whatever could be read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace TorveVia.Toolkit.Services
{
    public sealed class SupportBundleService
    {
        private readonly string appDataFolder;
        private readonly string supportFolder;
        private readonly string ninjaTraderUserDataFolder;
        private readonly string torveViaFolder;
        private readonly string torveViaLogsFolder;
        /// <summary>
        /// A text file whose trimmed content is read as a folder path to search for chart trader
        /// logs.
        /// </summary>
        private readonly string chartTraderPointerFile;

        public SupportBundleService()
        {
            appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TorveViaToolkit");

            supportFolder = Path.Combine(appDataFolder, "SupportBundles");

            ninjaTraderUserDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "NinjaTrader 8");

            torveViaFolder = Path.Combine(ninjaTraderUserDataFolder, "TorveVia");
            torveViaLogsFolder = Path.Combine(torveViaFolder, "Logs");
            chartTraderPointerFile = Path.Combine(torveViaFolder, "TorveViaChartTrader_LogPath.txt");

            Directory.CreateDirectory(supportFolder);
        }

        public string CreateSupportBundle()
        {
            // The stamp has one-second resolution; a bundle with the same name is deleted first so
            // that a second call within the same second replaces it rather than failing in
            // ZipArchiveMode.Create.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var bundlePath = Path.Combine(supportFolder, $"TorveVia-Diagnostics-{stamp}.zip");

            if (File.Exists(bundlePath))
                File.Delete(bundlePath);

            // The archive is disposed, writing out the finished zip, when the method returns, so
            // the returned path points to a complete file.
            using var zip = ZipFile.Open(bundlePath, ZipArchiveMode.Create);

            AddDiagnosticSummary(zip);

            AddLatestMatchingFile(zip, torveViaLogsFolder, "TorveVia_TradeCopier_*.log", "ProductLogs/TradeCopier");
            AddLatestMatchingFile(zip, torveViaLogsFolder, "TorveVia_RiskManager_*.log", "ProductLogs/RiskManager");
            AddLatestMatchingFile(zip, torveViaLogsFolder, "TorveViaChartTrader_*.log", "ProductLogs/ChartTrader");

            AddChartTraderLogFromPointer(zip);

            AddLatestFilesFromFolder(
                zip,
                Path.Combine(torveViaLogsFolder, "SignalPanel"),
                "TorveViaSignalPanel_*.log",
                "ProductLogs/SignalPanel",
                5);

            AddLatestFilesFromFolder(
                zip,
                Path.Combine(appDataFolder, "Logs"),
                "*.log",
                "ToolkitLogs",
                5);

            return bundlePath;
        }

        /// <summary>
        /// The writer is disposed at the end of the method, which flushes the text into the
        /// DiagnosticSummary.txt entry.
        /// </summary>
        private void AddDiagnosticSummary(ZipArchive zip)
        {
            var summaryLines =
                "TorveVia Toolkit Diagnostics" + Environment.NewLine +
                "--------------------------------" + Environment.NewLine +
                $"Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}" + Environment.NewLine +
                $"Windows: {Environment.OSVersion}" + Environment.NewLine +
                $".NET Runtime: {Environment.Version}" + Environment.NewLine +
                $"NinjaTrader Folder: {ninjaTraderUserDataFolder}" + Environment.NewLine +
                $"TorveVia Logs Folder: {torveViaLogsFolder}" + Environment.NewLine;

            var entry = zip.CreateEntry("DiagnosticSummary.txt", CompressionLevel.Optimal);

            using var writer = new StreamWriter(entry.Open());
            writer.Write(summaryLines);
        }

        private void AddChartTraderLogFromPointer(ZipArchive zip)
        {
            if (!File.Exists(chartTraderPointerFile))
                return;

            try
            {
                var text = File.ReadAllText(chartTraderPointerFile).Trim();
                if (string.IsNullOrWhiteSpace(text))
                    return;

                // The pointer's folder is searched with the same pattern and the same entry folder
                // as the Logs-folder search in CreateSupportBundle.
                AddLatestMatchingFile(zip, text, "TorveViaChartTrader_*.log", "ProductLogs/ChartTrader");
            }
            catch
            {
            }
        }

        private void AddLatestMatchingFile(ZipArchive zip, string folderPath, string searchPattern, string zipFolderName)
        {
            if (!Directory.Exists(folderPath))
                return;

            var latest = new DirectoryInfo(folderPath)
                .GetFiles(searchPattern, SearchOption.TopDirectoryOnly)
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .FirstOrDefault();

            if (latest == null)
                return;

            AddFileToZip(zip, latest.FullName, zipFolderName + "/" + latest.Name);
        }

        /// <summary>
        /// Searches subfolders too, keeps the maxFiles newest by write time, and keeps their
        /// relative paths with forward slashes, so a\b.log becomes &lt;zipFolderName&gt;/a/b.log.
        /// </summary>
        private void AddLatestFilesFromFolder(ZipArchive zip, string folderPath, string searchPattern, string zipFolderName, int maxFiles)
        {
            if (!Directory.Exists(folderPath))
                return;

            var files = new DirectoryInfo(folderPath)
                .GetFiles(searchPattern, SearchOption.AllDirectories)
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .Take(maxFiles)
                .ToList();

            foreach (var file in files)
            {
                var relative = Path.GetRelativePath(folderPath, file.FullName)
                    .Replace("\\", "/");

                AddFileToZip(zip, file.FullName, zipFolderName + "/" + relative);
            }
        }

        /// <summary>
        /// Entry names use forward slashes as zip paths expect; a failure such as a log file locked
        /// by another process is ignored so the rest of the bundle is still written.
        /// </summary>
        private void AddFileToZip(ZipArchive zip, string filePath, string entryName)
        {
            if (!File.Exists(filePath))
                return;

            try
            {
                zip.CreateEntryFromFile(filePath, entryName.Replace("\\", "/"), CompressionLevel.Optimal);
            }
            catch
            {
            }
        }
    }
}
