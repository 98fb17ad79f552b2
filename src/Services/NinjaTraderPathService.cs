/*
 * Maps each PackageFileTarget to the folder where files of that kind belong, rooted at
 * "NinjaTrader 8" under the user's Documents folder. Paths are worked out on each call, and
 * nothing is created or checked on disk. PackageImportService uses these folders to confirm that a
 * manifest's TargetPath stays inside its destination.
 */
using System;
using System.IO;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Resolves NinjaTrader destination folders.
///
/// Typical NT8 locations:
///
/// Indicators:
/// Documents\NinjaTrader 8\bin\Custom\Indicators
///
/// Strategies:
/// Documents\NinjaTrader 8\bin\Custom\Strategies
///
/// Add-ons:
/// Documents\NinjaTrader 8\bin\Custom\AddOns
///
/// Templates:
/// Documents\NinjaTrader 8\templates
/// </summary>
public sealed class NinjaTraderPathService
{
    /// <summary>
    /// Recomputed on every access from the current Documents location; whether the folder exists is
    /// not checked.
    /// </summary>
    public string NinjaTraderRoot =>
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments),
            "NinjaTrader 8");

    public string GetTargetFolder(PackageFileTarget target)
    {
        switch (target)
        {
            case PackageFileTarget.NinjaTraderIndicators:
                return Path.Combine(
                    NinjaTraderRoot,
                    "bin",
                    "Custom",
                    "Indicators");

            case PackageFileTarget.NinjaTraderStrategies:
                return Path.Combine(
                    NinjaTraderRoot,
                    "bin",
                    "Custom",
                    "Strategies");

            case PackageFileTarget.NinjaTraderAddOns:
                return Path.Combine(
                    NinjaTraderRoot,
                    "bin",
                    "Custom",
                    "AddOns");

            case PackageFileTarget.NinjaTraderTemplates:
                return Path.Combine(
                    NinjaTraderRoot,
                    "templates");

            // This target is resolved under the roaming application data folder, outside the
            // NinjaTrader tree.
            case PackageFileTarget.ToolkitInternal:
                return Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.ApplicationData),
                    "TorveViaToolkit",
                    "Internal");

            // Any other enum value falls back to the NinjaTrader root folder instead of throwing.
            default:
                return NinjaTraderRoot;
        }
    }
}
