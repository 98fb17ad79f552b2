/*
 * Backs the package builder screen. It loads the product list once at construction, keeps the
 * chosen source file paths and a timestamped log, and passes the selected product, the files that
 * still exist and OutputFolder to PackageBuilderService. Commands use RelayCommand, which is
 * always enabled, so each handler checks its own preconditions and reports problems through the
 * log and a message box. Exceptions from the build are caught and shown instead of propagating.
 * The class raises no property change notifications, so only the collections update the view when
 * they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;

namespace TorveVia.Toolkit.ViewModels;

/// <summary>
/// ViewModel for the Package Builder tab.
///
/// Responsibilities:
/// - Load product templates from ProductRegistryService
/// - Allow source files to be selected
/// - Allow output folder to be selected/defaulted
/// - Delegate real package building to PackageBuilderService
/// - Show build logs and failures to the UI
/// </summary>
public sealed class PackageBuilderViewModel
{
    private readonly ProductRegistryService productRegistryService;
    private readonly PackageBuilderService packageBuilderService;

    public ObservableCollection<ProductManifest> Products { get; }
    public ObservableCollection<string> SourceFiles { get; }
    public ObservableCollection<string> BuildLogs { get; }

    /// <summary>
    /// Declared non-null but stays null until the view sets it; BuildPackage checks for null before
    /// using it.
    /// </summary>
    public ProductManifest SelectedProduct { get; set; } = null!;

    /// <summary>
    /// The constructor replaces this with a folder on the Desktop.
    /// </summary>
    public string OutputFolder { get; set; } = string.Empty;

    public ICommand BuildPackageCommand { get; }
    public ICommand BrowseSourceFileCommand { get; }
    public ICommand BrowseOutputFolderCommand { get; }
    public ICommand RemoveSourceFileCommand { get; }
    public ICommand ClearBuildLogCommand { get; }

    public PackageBuilderViewModel()
    {
        productRegistryService = new ProductRegistryService();
        packageBuilderService = new PackageBuilderService();

        // A snapshot of the registry taken at construction; products registered later appear only
        // in a new view model.
        Products = new ObservableCollection<ProductManifest>(productRegistryService.GetProducts());
        SourceFiles = new ObservableCollection<string>();
        BuildLogs = new ObservableCollection<string>();

        // Default destination; PackageBuilderService creates the folder if it does not exist.
        OutputFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            "TorveViaPackages");

        BuildPackageCommand = new RelayCommand(_ => BuildPackage());
        BrowseSourceFileCommand = new RelayCommand(_ => BrowseSourceFiles());

        // The parameter is expected to be the path string of the list item; any other value is
        // ignored.
        RemoveSourceFileCommand = new RelayCommand(parameter =>
        {
            if (parameter is string file && SourceFiles.Contains(file))
            {
                SourceFiles.Remove(file);
                AppendLog($"Removed file: {Path.GetFileName(file)}");
            }
        });

        ClearBuildLogCommand = new RelayCommand(_ => BuildLogs.Clear());

        BrowseOutputFolderCommand = new RelayCommand(_ =>
        {
            MessageBox.Show(
                "For now, type or paste the output folder path manually.",
                "Package Builder",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        });

        AppendLog("Package Builder ready.");
    }

    private void BrowseSourceFiles()
    {
        // The first filter entry limits the list to .cs and .xml files, and the second allows any
        // file.
        var dialog = new OpenFileDialog
        {
            Title = "Select source files",
            Filter = "NinjaTrader Files (*.cs;*.xml)|*.cs;*.xml|All Files (*.*)|*.*",
            Multiselect = true
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Paths already in the list, matched by exact string, are skipped, so selecting a file
        // again does not add it twice.
        foreach (var file in dialog.FileNames)
        {
            if (!SourceFiles.Contains(file))
            {
                SourceFiles.Add(file);
                AppendLog($"Added file: {Path.GetFileName(file)}");
            }
        }
    }

    private void BuildPackage()
    {
        try
        {
            AppendLog("Starting package build.");

            if (SelectedProduct == null)
            {
                AppendLog("Build stopped: no product selected.");
                MessageBox.Show("Select a product before building a package.", "Package Builder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AppendLog($"Selected product: {SelectedProduct.Name} v{SelectedProduct.Version}");

            if (SourceFiles.Count == 0)
            {
                AppendLog("Build stopped: no source files selected.");
                MessageBox.Show("Add at least one source file before building a package.", "Package Builder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Drops files deleted since they were picked. The count logged is then accurate, and
            // an all-missing list stops here instead of reaching the service's empty-list
            // exception.
            var validFiles = SourceFiles.Where(File.Exists).ToList();
            AppendLog($"Valid source files: {validFiles.Count}");

            if (validFiles.Count == 0)
            {
                AppendLog("Build stopped: no valid files found.");
                MessageBox.Show("None of the selected source files could be found.", "Package Builder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AppendLog($"Output folder: {OutputFolder}");
            AppendLog("Generating package manifest and hashes.");

            // Service errors, such as two inputs with the same file name, are caught below and
            // shown to the user.
            var packagePath = packageBuilderService.BuildPackage(
                SelectedProduct,
                validFiles,
                OutputFolder);

            AppendLog($"Package built successfully: {packagePath}");

            MessageBox.Show(
                $"Package built successfully:\n\n{packagePath}",
                "Package Builder",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            AppendLog($"Build failed: {ex.Message}");
            MessageBox.Show(
                $"Package build failed.\n\n{ex.Message}",
                "Package Builder",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Each entry is prefixed with the local time in HH:mm:ss form.
    /// </summary>
    private void AppendLog(string message)
    {
        BuildLogs.Add($"[{DateTime.Now:HH:mm:ss}] {message}");
    }
}
