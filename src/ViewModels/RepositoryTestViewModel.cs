/*
 * Loads the local product feed through PackageRepositoryService and writes its version, then each
 * product's id, latest version, channel and availability, to a timestamped log for the user to
 * inspect.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorveVia.Toolkit.Services;

namespace TorveVia.Toolkit.ViewModels;

public sealed class RepositoryTestViewModel
{
    private readonly PackageRepositoryService repositoryService;

    public ObservableCollection<string> Logs { get; }

    public ICommand LoadFeedCommand { get; }
    public ICommand ClearLogCommand { get; }

    public RepositoryTestViewModel()
    {
        repositoryService = new PackageRepositoryService();

        Logs = new ObservableCollection<string>();

        LoadFeedCommand = new RelayCommand(_ =>
        {
            LoadFeed();
        });

        ClearLogCommand = new RelayCommand(_ =>
        {
            Logs.Clear();
        });

        AppendLog("Repository Test ready.");
    }

    private void LoadFeed()
    {
        try
        {
            AppendLog("Loading product feed...");

            // PackageRepositoryService.LoadFeed returns an empty feed instead of throwing when the
            // file cannot be read or parsed, so such a failure appears here as zero products
            // rather than reaching the catch below.
            var feed = repositoryService.LoadFeed();

            AppendLog($"Feed Version: {feed.FeedVersion}");
            AppendLog($"Products Found: {feed.Products.Count}");

            foreach (var product in feed.Products)
            {
                AppendLog(
                    $"{product.ProductId} | " +
                    $"v{product.LatestVersion} | " +
                    $"{product.Channel} | " +
                    $"Available={product.IsAvailable}");
            }

            AppendLog("Feed loaded successfully.");
        }
        catch (Exception ex)
        {
            AppendLog($"Feed load failed: {ex.Message}");
        }
    }

    private void AppendLog(string message)
    {
        // Each entry is prefixed with the local time in HH:mm:ss form.
        Logs.Add($"[{DateTime.Now:HH:mm:ss}] {message}");
    }
}
