/*
 * Offers one-click utilities for a fixed-named application folder under My Documents. It opens
 * several of that folder's subfolders in the shell and backs up two subfolders into a timestamped
 * folder. It also resets three cache folders and launches an executable under Program Files. The
 * folder openers and the launcher check that their target exists and warn if it is absent. The
 * backup, cache and launch handlers wrap their work in try/catch and show the exception message in
 * an error box; the folder openers do not.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class NinjaTraderToolsView : UserControl
{
    public NinjaTraderToolsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each folder opener builds its path from My Documents, warns and stops if the folder is
    /// missing, and otherwise hands the folder to the shell via UseShellExecute.
    /// </summary>
    private void OpenNinjaTraderFolder_Click(object sender, RoutedEventArgs e)
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "NinjaTrader 8");

        if (!Directory.Exists(path))
        {
            MessageBox.Show(
                "NinjaTrader 8 folder was not found.",
                "TorveVia Toolkit",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }

    private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "NinjaTrader 8",
            "log");

        if (!Directory.Exists(path))
        {
            MessageBox.Show("NinjaTrader 8 log folder was not found.", "TorveVia Toolkit", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }

    private void OpenTraceFolder_Click(object sender, RoutedEventArgs e)
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "NinjaTrader 8",
            "trace");

        if (!Directory.Exists(path))
        {
            MessageBox.Show("NinjaTrader 8 trace folder was not found.", "TorveVia Toolkit", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }

    private void OpenReplayFolder_Click(object sender, RoutedEventArgs e)
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "NinjaTrader 8",
            "db",
            "replay");

        if (!Directory.Exists(path))
        {
            MessageBox.Show("NinjaTrader 8 replay folder was not found.", "TorveVia Toolkit", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }

    private void BackupWorkspaces_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var documentsPath = Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments);

            var nt8Path = Path.Combine(documentsPath, "NinjaTrader 8");

            var backupRootPath = Path.Combine(
                documentsPath,
                "TorveViaBackups");

            // CreateDirectory does nothing when the folder already exists, so repeated backups
            // share one root.
            Directory.CreateDirectory(backupRootPath);

            // The year-month-day_hour-minute-second format has no colons, which keeps it valid in
            // a folder name. Two backups in the same second land in the same folder, where
            // overwrite: true lets the second replace matching files.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

            var backupPath = Path.Combine(
                backupRootPath,
                $"NT8_Backup_{timestamp}");

            Directory.CreateDirectory(backupPath);

            // Only these two subfolders are copied. If either is missing, Directory.GetFiles in
            // CopyDirectory throws and the catch reports it, leaving a partly filled backup
            // folder.
            string[] foldersToBackup =
            {
                "workspaces",
                "templates"
            };

            foreach (var folder in foldersToBackup)
            {
                var sourcePath = Path.Combine(nt8Path, folder);
                var destinationPath = Path.Combine(backupPath, folder);

                CopyDirectory(sourcePath, destinationPath);
            }

            MessageBox.Show(
                "Workspace backup completed successfully.",
                "TorveVia Toolkit",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // MessageBox.Show blocks, so the backup folder opens only after the success box is
            // dismissed.
            Process.Start(new ProcessStartInfo
            {
                FileName = backupPath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                ex.Message,
                "Backup Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Recursively mirrors sourceDir into destinationDir. It first copies the files at this level,
    /// overwriting same-named files, then recurses into each subfolder with the matching
    /// destination path. Empty folders are still recreated because the destination is created
    /// before anything is copied.
    /// </summary>
    private void CopyDirectory(
        string sourceDir,
        string destinationDir)
    {
        Directory.CreateDirectory(destinationDir);

        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(file);
            var destinationFile = Path.Combine(destinationDir, fileName);

            File.Copy(file, destinationFile, overwrite: true);
        }

        foreach (var directory in Directory.GetDirectories(sourceDir))
        {
            var directoryName = Path.GetFileName(directory);
            var destinationSubDir = Path.Combine(destinationDir, directoryName);

            CopyDirectory(directory, destinationSubDir);
        }
    }

    private void ClearNinjaTraderCache_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var confirmResult = MessageBox.Show(
                "This will clear NinjaTrader cache folders.\n\nClose NinjaTrader before continuing.\n\nContinue?",
                "Clear NinjaTrader Cache",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Answering No cancels with nothing deleted.
            if (confirmResult != MessageBoxResult.Yes)
            {
                return;
            }

            var nt8Path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "NinjaTrader 8");

            string[] foldersToClear =
            {
            Path.Combine(nt8Path, "cache"),
            Path.Combine(nt8Path, "db", "cache"),
            Path.Combine(nt8Path, "tmp")
        };

            var clearedCount = 0;

            // Missing folders are skipped and not counted. Each existing one is deleted with its
            // contents and recreated empty, so clearedCount reports only folders actually reset.
            // An exception partway through, such as from a locked file, leaves earlier folders
            // already cleared.
            foreach (var folder in foldersToClear)
            {
                if (!Directory.Exists(folder))
                {
                    continue;
                }

                Directory.Delete(folder, recursive: true);
                Directory.CreateDirectory(folder);

                clearedCount++;
            }

            MessageBox.Show(
                $"NinjaTrader cache cleared successfully.\n\nFolders reset: {clearedCount}",
                "TorveVia Toolkit",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                ex.Message,
                "Cache Clear Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void LaunchNinjaTrader_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var programFiles = Environment.GetFolderPath(
                Environment.SpecialFolder.ProgramFiles);

            // The executable path is fixed under the Program Files folder that matches this
            // process's bitness, and no other install location is searched.
            var exePath = Path.Combine(
                programFiles,
                "NinjaTrader 8",
                "bin",
                "NinjaTrader.exe");

            if (!File.Exists(exePath))
            {
                MessageBox.Show(
                    "NinjaTrader.exe was not found.",
                    "TorveVia Toolkit",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                ex.Message,
                "Launch Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }
}
