using System;
using System.Collections.Generic;

namespace TorveVia.Toolkit.Models;

/// <summary>
/// What the toolkit installed for one product, saved by InstalledProductRegistryService.
/// </summary>
public sealed class InstalledProductRecord
{
    public string ProductId { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public ReleaseChannel Channel { get; set; }
    public DateTime InstalledUtc { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    public List<string> InstalledFiles { get; set; } = new();
}
