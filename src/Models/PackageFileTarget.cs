namespace TorveVia.Toolkit.Models;

/// <summary>
/// Where a package file is deployed; NinjaTraderPathService resolves each value to a folder.
/// </summary>
public enum PackageFileTarget
{
    NinjaTraderIndicators,
    NinjaTraderStrategies,
    NinjaTraderAddOns,
    NinjaTraderTemplates,
    ToolkitInternal
}
