namespace TorveVia.Toolkit.Models;

/// <summary>
/// User settings saved by ToolkitSettingsService.
/// </summary>
public sealed class ToolkitSettings
{
    public bool DeveloperModeEnabled { get; set; }
}
