/*
 * Drives importing in two steps. Choosing a file in BrowsePackage immediately extracts and
 * validates it through PackageImportService and stores the result; the import command later
 * installs that stored result through ProductInstallService. importedPackage is the state shared
 * by the two steps, and a failed validation clears it, so the import command then asks the user to
 * select a package. IsImporting blocks overlapping installs and drives the button label, and each
 * step writes a timestamped line to ImportLogs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;

namespace TorveVia.Toolkit.ViewModels;

public sealed class PackageImportViewModel : INotifyPropertyChanged
{
    private readonly PackageImportService importService;
    private readonly ProductInstallService installService;

    private string packagePath = string.Empty;
    private string packageInfoText = "No package selected.";
    /// <summary>
    /// Null until a package validates, and set back to null whenever validation fails.
    /// </summary>
    private ImportedPackageResult? importedPackage;
    private bool isImporting;

    public string PackagePath
    {
        get => packagePath;
        set
        {
            packagePath = value;
            OnPropertyChanged();
        }
    }

    public string PackageInfoText
    {
        get => packageInfoText;
        set
        {
            packageInfoText = value;
            OnPropertyChanged();
        }
    }

    public bool IsImporting
    {
        get => isImporting;
        set
        {
            isImporting = value;
            OnPropertyChanged();
            // ImportButtonText is computed from IsImporting and has no setter, so it needs its own
            // notification whenever the flag changes.
            OnPropertyChanged(nameof(ImportButtonText));
        }
    }

    public string ImportButtonText =>
        IsImporting ? "Importing..." : "Import Package";

    public ObservableCollection<string> ImportLogs { get; }

    public ICommand BrowsePackageCommand { get; }
    public ICommand ImportPackageCommand { get; }
    public ICommand ClearImportLogCommand { get; }

    public PackageImportViewModel()
    {
        importService = new PackageImportService();
        installService = new ProductInstallService();
        ImportLogs = new ObservableCollection<string>();

        BrowsePackageCommand = new RelayCommand(_ => BrowsePackage());

        // RelayCommand takes an Action<object?>, so this lambda is async void and Execute returns
        // at the first await. ImportPackageAsync catches its own exceptions inside its body.
        ImportPackageCommand = new RelayCommand(async _ =>
        {
            await ImportPackageAsync();
        });

        ClearImportLogCommand = new RelayCommand(_ => ImportLogs.Clear());

        AppendLog("Package Import ready.");
    }

    private void BrowsePackage()
    {
        try
        {
            var dialog = new OpenFileDialog
            {
                Title = "Import TorveVia Package",
                Filter = "TorveVia Package (*.pspkg)|*.pspkg|Zip Files (*.zip)|*.zip"
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The path is set before validation runs, so it still shows the chosen file if
            // validation fails.
            PackagePath = dialog.FileName;

            AppendLog($"Selected package: {PackagePath}");

            // Validation runs synchronously at selection time. The extraction folder it creates is
            // the one the install step later reads from.
            importedPackage = importService.ImportPackage(PackagePath);

            UpdatePackageInfo(importedPackage.Manifest);

            AppendLog("Package validated successfully.");
        }
        catch (Exception ex)
        {
            importedPackage = null;
            PackageInfoText = "Package validation failed.";

            AppendLog($"Package validation failed: {ex.Message}");

            MessageBox.Show(
                ex.Message,
                "Package Validation Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private async Task ImportPackageAsync()
    {
        // A second click while an install is running is ignored. No await comes between this check
        // and setting IsImporting, so two clicks cannot both pass.
        if (IsImporting)
        {
            return;
        }

        // Copied to a local so the install and the final message use the package validated before
        // the await, even if browsing replaces importedPackage in the meantime.
        var package = importedPackage;

        try
        {
            if (package == null)
            {
                MessageBox.Show(
                    "Select a package before importing.",
                    "Package Import",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            IsImporting = true;

            AppendLog($"Installing package {package.Manifest.ProductName} {package.Manifest.Version}");

            await installService.InstallImportedPackageAsync(
                package.Manifest,
                package.ExtractedFolderPath);

            AppendLog("Package installed successfully.");

            MessageBox.Show(
                $"Imported package:\n\n" +
                $"{package.Manifest.ProductName}\n" +
                $"Version {package.Manifest.Version}",
                "TorveVia Toolkit",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            AppendLog($"Import failed: {ex.Message}");

            MessageBox.Show(
                ex.Message,
                "Package Import Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Also runs after the early return for a missing package, where the flag was never
            // set; setting it to false again only raises the change notifications.
            IsImporting = false;
        }
    }

    private void UpdatePackageInfo(PackageManifest manifest)
    {
        if (manifest == null)
        {
            PackageInfoText = "No package information available.";
            return;
        }

        // Files.Count is safe here because validation has already rejected a null or empty file
        // list.
        PackageInfoText =
            $"Product: {manifest.ProductName}\n" +
            $"Version: {manifest.Version}\n" +
            $"Channel: {manifest.Channel}\n" +
            $"Files: {manifest.Files.Count}";
    }

    private void AppendLog(string message)
    {
        ImportLogs.Add($"[{DateTime.Now:HH:mm:ss}] {message}");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
