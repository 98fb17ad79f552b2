/*
 * Drives a product catalog screen. It merges a product registry with installed records, locally
 * saved state and a remote package feed into Products. It then derives ProductGroups from Products
 * by applying the selected filter and search text and sorting the matches into type sections.
 * Install, uninstall and rollback handlers set the product's state, call the matching service,
 * save the whole Products list through the storage service on success, and rebuild the groups.
 * ApplyFilters has to run after any change to Products, the filter or the search, because groups
 * are rebuilt snapshots rather than live views.
 */
using Microsoft.Win32;
using TorveVia.Toolkit.Models;
using TorveVia.Toolkit.Services;
using TorveVia.Toolkit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace TorveVia.Toolkit.ViewModels;

/// <summary>
/// Raises PropertyChanged only for the filter, search and style-key properties. Product changes
/// reach the view through RefreshProduct's remove-and-insert and through group rebuilds.
/// </summary>
public sealed class DownloadsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Services are created in the constructor and kept for the view model's lifetime, while the
    /// product registry service is created fresh on each load.
    /// </summary>
    private readonly ProductInstallService installService;
    private readonly ProductUninstallService uninstallService;
    private readonly ProductRollbackService rollbackService;
    private readonly ProductStorageService storageService;
    private readonly InstalledProductRegistryService installedRegistry;
    private readonly PackageRepositoryService repositoryService;

    /// <summary>
    /// Set directly to "All" in the constructor, which skips the setter's notifications and
    /// rebuild.
    /// </summary>
    private string selectedFilter;
    private string searchText;

    public ObservableCollection<ProductManifest> Products { get; }
    public ObservableCollection<ProductGroupViewModel> ProductGroups { get; }
    public ObservableCollection<string> Filters { get; }

    /// <summary>
    /// A new value re-raises all three style keys, since each depends on the selection, and then
    /// rebuilds the groups. An identical value returns early and skips the rebuild.
    /// </summary>
    public string SelectedFilter
    {
        get => selectedFilter;
        set
        {
            if (selectedFilter == value)
            {
                return;
            }

            selectedFilter = value;
            OnPropertyChanged(nameof(SelectedFilter));
            OnPropertyChanged(nameof(AllFilterStyleKey));
            OnPropertyChanged(nameof(InstalledFilterStyleKey));
            OnPropertyChanged(nameof(UpdatesFilterStyleKey));
            ApplyFilters();
        }
    }

    /// <summary>
    /// Every distinct change rebuilds the groups at once. The text is trimmed and lowercased only
    /// inside ApplyFilters, so the stored value keeps the user's spacing and case.
    /// </summary>
    public string SearchText
    {
        get => searchText;
        set
        {
            if (searchText == value)
            {
                return;
            }

            searchText = value;
            OnPropertyChanged(nameof(SearchText));
            ApplyFilters();
        }
    }

    /// <summary>
    /// Each style key is a string chosen by exact comparison with the filter text. A selection of
    /// "all" in lower case gives all three buttons NavButtonStyle, yet ApplyFilters still shows
    /// every product.
    /// </summary>
    public string AllFilterStyleKey =>
        SelectedFilter == "All" ? "PrimaryButtonStyle" : "NavButtonStyle";

    public string InstalledFilterStyleKey =>
        SelectedFilter == "Installed" ? "PrimaryButtonStyle" : "NavButtonStyle";

    /// <summary>
    /// Uses a warning style key rather than the primary one when selected.
    /// </summary>
    public string UpdatesFilterStyleKey =>
        SelectedFilter == "Updates Available" ? "WarningButtonStyle" : "NavButtonStyle";

    public ICommand InstallCommand { get; }
    public ICommand UninstallCommand { get; }
    public ICommand RollbackCommand { get; }
    /// <summary>
    /// Accepts only a string parameter and ignores any other type. An unknown string is stored but
    /// filters nothing out in ApplyFilters.
    /// </summary>
    public ICommand SelectFilterCommand { get; }
    public ICommand OpenReleaseNotesCommand { get; }
    public ICommand RefreshCommand { get; }

    /// <summary>
    /// Filter state and the services are set up before LoadProducts, which uses the registry,
    /// storage and repository services. ApplyFilters runs last so the first groups reflect the
    /// loaded products.
    /// </summary>
    public DownloadsViewModel()
    {
        installService = new ProductInstallService();
        uninstallService = new ProductUninstallService();
        rollbackService = new ProductRollbackService();

        SelectFilterCommand = new RelayCommand(parameter =>
        {
            if (parameter is string value)
            {
                SelectedFilter = value;
            }
        });

        storageService = new ProductStorageService();
        installedRegistry = new InstalledProductRegistryService();
        repositoryService = new PackageRepositoryService();
        Products = new ObservableCollection<ProductManifest>();
        ProductGroups = new ObservableCollection<ProductGroupViewModel>();
        Filters = new ObservableCollection<string>
        {
            "All",
            "Installed",
            "Updates Available"
        };
        selectedFilter = "All";
        searchText = string.Empty;

        LoadProducts();

        // Each product command ignores any parameter that is not a ProductManifest.
        InstallCommand = new RelayCommand(async parameter =>
        {
            if (parameter is ProductManifest product)
            {
                await InstallProductAsync(product);
            }
        });

        UninstallCommand = new RelayCommand(parameter =>
        {
            if (parameter is ProductManifest product)
            {
                UninstallProduct(product);
            }
        });

        RollbackCommand = new RelayCommand(parameter =>
        {
            if (parameter is ProductManifest product)
            {
                RollbackProduct(product);
            }
        });

        OpenReleaseNotesCommand = new RelayCommand(parameter =>
        {
            if (parameter is ProductManifest product)
            {
                OpenReleaseNotes(product);
            }
        });

        // Ignores its parameter and rebuilds Products from all the sources.
        RefreshCommand = new RelayCommand(parameter =>
        {
            ReloadProducts();
        });

        ApplyFilters();
    }

    /// <summary>
    /// Groups are cleared first and rebuilt only after LoadProducts has refilled Products.
    /// </summary>
    private void ReloadProducts()
    {
        Products.Clear();
        ProductGroups.Clear();

        LoadProducts();
        ApplyFilters();
    }

    /// <summary>
    /// Precedence for each product runs in three steps. The installed registry sets the install
    /// details first. Saved state then fills IsInstalled and InstalledVersion only when the product
    /// is still not marked installed. Last, the remote feed overwrites Version, Channel, the URLs
    /// and the hash. So an installed record on one channel and a feed entry on another ends with
    /// the feed's channel.
    /// </summary>
    private void LoadProducts()
    {
        Products.Clear();

        var registry = new ProductRegistryService();
        var products = registry.GetProducts();
        var installedProducts = installedRegistry.GetInstalledProducts();
        var savedProducts = storageService.LoadProducts();
        var remoteFeed = repositoryService.LoadFeed();

        foreach (var product in products)
        {
            // Each source is matched by Id through a linear scan, so if a source holds duplicates,
            // the first matching record wins.
            var installed = installedProducts.FirstOrDefault(x => x.ProductId == product.Id);
            if (installed is not null)
            {
                product.IsInstalled = true;
                product.InstalledVersion = installed.Version;
                product.Channel = installed.Channel;
                // The stored install time is UTC and is converted to local time here.
                product.InstalledDate = installed.InstalledUtc.ToLocalTime();
                product.PackagePath = installed.PackagePath;
            }

            var saved = savedProducts.FirstOrDefault(x => x.Id == product.Id);
            if (saved is not null && !product.IsInstalled)
            {
                product.IsInstalled = saved.IsInstalled;
                product.InstalledVersion = saved.InstalledVersion;
            }

            var remoteProduct = remoteFeed.Products.FirstOrDefault(x =>
                x.ProductId == product.Id);

            if (remoteProduct is not null)
            {
                product.Version = remoteProduct.LatestVersion;
                product.Channel = remoteProduct.Channel;
                product.DownloadUrl = remoteProduct.PackageUrl;
                product.ReleaseNotesUrl = remoteProduct.ReleaseNotesUrl;
                product.PackageHash = remoteProduct.PackageHash;
            }

            Products.Add(product);
        }
    }

    /// <summary>
    /// The busy text is picked before the call: "Updating..." for an installed product, otherwise
    /// "Installing...". RefreshProduct runs before the await so the busy row is shown during the
    /// install.
    /// </summary>
    private async System.Threading.Tasks.Task InstallProductAsync(ProductManifest product)
    {
        product.IsBusy = true;
        product.BusyText = product.IsInstalled
            ? "Updating..."
            : "Installing...";

        RefreshProduct(product);

        try
        {
            await installService.InstallOrUpdateAsync(product);

            // Only a successful install saves, and it saves every product in the list, not just
            // this one.
            storageService.SaveProducts(Products.ToList());
        }
        catch (Exception ex)
        {
            // A failure marks the product Failed and reports it in a dialog. Nothing is saved, so
            // the stored state stays as it was before the attempt.
            product.InstallState = ProductInstallState.Failed;

            MessageBox.Show(
                $"Install failed for {product.Name}.\n\n{ex.Message}",
                "Install Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Runs on success and on failure, clearing the busy flags and rebuilding the groups so
            // the filters see the new install state.
            product.IsBusy = false;
            product.BusyText = string.Empty;

            RefreshProduct(product);
            ApplyFilters();
        }
    }

    /// <summary>
    /// Asks for confirmation first. Any answer other than Yes returns and leaves the product
    /// untouched.
    /// </summary>
    private void UninstallProduct(ProductManifest product)
    {
        var confirmation = MessageBox.Show(
            $"Uninstall {product.Name}?\n\nThis will remove the installed NinjaTrader files for this product.",
            "Confirm Uninstall",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (confirmation != MessageBoxResult.Yes)
        {
            return;
        }

        product.IsBusy = true;
        product.BusyText = "Uninstalling...";
        product.InstallState = ProductInstallState.Uninstalling;

        RefreshProduct(product);

        try
        {
            // Install fields are reset only after the service returns. A throwing uninstall leaves
            // IsInstalled and the versions as they were, with only InstallState set to Failed.
            uninstallService.UninstallProduct(product.Id);

            product.IsInstalled = false;
            product.InstallState = ProductInstallState.NotInstalled;
            product.InstalledVersion = string.Empty;
            product.PreviousVersion = string.Empty;
            product.PackagePath = string.Empty;
            product.InstalledDate = null;

            storageService.SaveProducts(Products.ToList());
        }
        catch (Exception ex)
        {
            product.InstallState = ProductInstallState.Failed;

            MessageBox.Show(
                $"Uninstall failed for {product.Name}.\n\n{ex.Message}",
                "Uninstall Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            product.IsBusy = false;
            product.BusyText = string.Empty;

            RefreshProduct(product);
            ApplyFilters();
        }
    }

    /// <summary>
    /// Unlike install and uninstall, rollback sets no IsBusy flag. The RollingBack state is
    /// assigned without a RefreshProduct call before the service runs.
    /// </summary>
    private void RollbackProduct(ProductManifest product)
    {
        var confirmation = MessageBox.Show(
            $"Rollback {product.Name} to v{product.PreviousVersion}?",
            "Confirm Rollback",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (confirmation != MessageBoxResult.Yes)
        {
            return;
        }

        product.InstallState = ProductInstallState.RollingBack;

        try
        {
            rollbackService.Rollback(product);

            product.InstallState = ProductInstallState.Installed;

            storageService.SaveProducts(Products.ToList());
            RefreshProduct(product);
            ApplyFilters();
        }
        catch (Exception ex)
        {
            // On failure the row and groups are refreshed before the dialog opens, so the
            // RollbackFailed state is already applied while the message is shown.
            product.InstallState = ProductInstallState.RollbackFailed;

            RefreshProduct(product);
            ApplyFilters();

            MessageBox.Show(
                $"Rollback failed for {product.Name}.\n\n{ex.Message}",
                "Rollback Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Only an absolute http or https address, after trimming, is opened through the shell. An
    /// empty value, a relative address, or another scheme such as file or mailto returns without
    /// any message.
    /// </summary>
    private void OpenReleaseNotes(ProductManifest product)
    {
        if (product == null || string.IsNullOrWhiteSpace(product.ReleaseNotesUrl))
        {
            return;
        }

        if (!Uri.TryCreate(product.ReleaseNotesUrl.Trim(), UriKind.Absolute, out var releaseNotesUri) ||
            (releaseNotesUri.Scheme != Uri.UriSchemeHttp && releaseNotesUri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = releaseNotesUri.AbsoluteUri,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Rebuilds ProductGroups from scratch in three steps: filter by SelectedFilter, narrow by
    /// search, then bucket by type. "All", or any unrecognized filter, keeps every product.
    /// </summary>
    private void ApplyFilters()
    {
        ProductGroups.Clear();

        IEnumerable<ProductManifest> filteredProducts = Products;

        if (SelectedFilter == "Installed")
        {
            filteredProducts = filteredProducts.Where(x => x.IsInstalled);
        }
        else if (SelectedFilter == "Updates Available")
        {
            filteredProducts = filteredProducts.Where(x => HasUpdateAvailable(x));
        }

        // The search text is trimmed and lowercased once and compared with lowercased fields, so "
        // Trend " matches a name containing "trend". Tier and Description are read by reflection
        // and never match if the runtime type lacks them.
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var search = SearchText.Trim().ToLowerInvariant();

            filteredProducts = filteredProducts.Where(x =>
                ContainsSearchValue(x.Name, search) ||
                ContainsSearchValue(x.Id, search) ||
                ContainsSearchValue(x.Channel.ToString(), search) ||
                ContainsSearchValue(x.Type.ToString(), search) ||
                ContainsSearchValue(GetPropertyText(x, "Tier"), search) ||
                ContainsSearchValue(GetPropertyText(x, "Description"), search));
        }

        // Materialized once, so the type buckets and the leftover check use the same list and the
        // filters do not run again.
        var filteredList = filteredProducts.ToList();

        // Group order is fixed: Indicators, Strategies, AddOns, Utilities, then Other Products.
        // AddGroup leaves out any group that is empty.
        AddGroup(
            "Indicators",
            filteredList.Where(x => IsProductType(x, "Indicator", "Indicators")));

        AddGroup(
            "Strategies",
            filteredList.Where(x => IsProductType(x, "Strategy", "Strategies")));

        // Type text is checked against several spellings, ignoring case, so a type reading "ADDON"
        // lands in AddOns.
        AddGroup(
            "AddOns",
            filteredList.Where(x => IsProductType(x, "AddOn", "AddOns", "Add-On", "Add-Ons", "Addon")));

        AddGroup(
            "Utilities",
            filteredList.Where(x => IsProductType(x, "Utility", "Utilities", "Tool", "Tools")));

        // Products already placed in a group are collected here. Any product whose type matched no
        // alias, such as a type reading "Template", then falls into Other Products.
        var groupedProducts = ProductGroups
            .SelectMany(x => x.Products)
            .ToList();

        var uncategorizedProducts = filteredList
            .Where(x => !groupedProducts.Contains(x))
            .ToList();

        AddGroup(
            "Other Products",
            uncategorizedProducts);
    }

    /// <summary>
    /// Materializes the sequence and adds nothing when it is empty, so a type with no matching
    /// products gets no section.
    /// </summary>
    private void AddGroup(string title, IEnumerable<ProductManifest> products)
    {
        var groupProducts = products.ToList();

        if (groupProducts.Count == 0)
        {
            return;
        }

        ProductGroups.Add(new ProductGroupViewModel(title, groupProducts));
    }

    /// <summary>
    /// Expects the search text already lowercased. Null or blank field values never match.
    /// </summary>
    private static bool ContainsSearchValue(string value, string search)
    {
        return !string.IsNullOrWhiteSpace(value) &&
               value.ToLowerInvariant().Contains(search);
    }

    /// <summary>
    /// True when the product's type text equals any accepted spelling, ignoring case. A null
    /// product matches no type.
    /// </summary>
    private static bool IsProductType(ProductManifest product, params string[] acceptedTypes)
    {
        if (product == null)
        {
            return false;
        }

        var typeText = product.Type.ToString();

        return acceptedTypes.Any(x => string.Equals(
            typeText,
            x,
            StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only installed products can have an update. A status text containing "Update" anywhere
    /// decides it at once. Otherwise LatestVersion, or Version when that is blank, goes to
    /// IsNewerVersion with InstalledVersion, as latest "2.1.0" then installed "2.0.3". A blank
    /// version on either side means no update.
    /// </summary>
    private static bool HasUpdateAvailable(ProductManifest product)
    {
        if (product == null)
        {
            return false;
        }

        if (!product.IsInstalled)
        {
            return false;
        }

        var statusText = GetPropertyText(product, "StatusText");

        if (!string.IsNullOrWhiteSpace(statusText) &&
            statusText.IndexOf("Update", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        var latestVersion = GetPropertyText(product, "LatestVersion");

        // Version holds the feed's latest version whenever LoadProducts found a feed entry. It
        // stands in when there is no LatestVersion property or that property is blank.
        if (string.IsNullOrWhiteSpace(latestVersion))
        {
            latestVersion = GetPropertyText(product, "Version");
        }

        if (string.IsNullOrWhiteSpace(product.InstalledVersion) ||
            string.IsNullOrWhiteSpace(latestVersion))
        {
            return false;
        }

        return VersionUtilities.IsNewerVersion(latestVersion, product.InstalledVersion);
    }

    /// <summary>
    /// Reads a public property by name from the runtime type. A null source, a missing property or
    /// a null value all return an empty string, so callers can test the result with
    /// IsNullOrWhiteSpace.
    /// </summary>
    private static string GetPropertyText(object source, string propertyName)
    {
        if (source == null)
        {
            return string.Empty;
        }

        PropertyInfo property = source.GetType().GetProperty(propertyName);

        if (property == null)
        {
            return string.Empty;
        }

        return property.GetValue(source, null)?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Removing and reinserting the same object at the same index raises collection change events
    /// so bound lists redraw that row. A product not found in Products is ignored. Groups hold
    /// their own collections and change only through ApplyFilters.
    /// </summary>
    private void RefreshProduct(ProductManifest product)
    {
        var index = Products.IndexOf(product);

        if (index >= 0)
        {
            Products.RemoveAt(index);
            Products.Insert(index, product);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Holds a fixed copy of the products it was built with and raises no change notifications, so
/// ApplyFilters replaces whole groups rather than editing them. DisplayTitle appends the count,
/// giving "Strategies (4)" for four products.
/// </summary>
public sealed class ProductGroupViewModel
{
    public string Title { get; }

    public int Count => Products.Count;

    public string DisplayTitle => $"{Title} ({Count})";

    public ObservableCollection<ProductManifest> Products { get; }

    public ProductGroupViewModel(
        string title,
        IEnumerable<ProductManifest> products)
    {
        Title = title;
        Products = new ObservableCollection<ProductManifest>(products);
    }
}
