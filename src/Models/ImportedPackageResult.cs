namespace TorveVia.Toolkit.Models;

/// <summary>
/// A validated package and the folder it was extracted to.
/// </summary>
public sealed class ImportedPackageResult
{
    public PackageManifest Manifest { get; set; } = new();
    public string ExtractedFolderPath { get; set; } = string.Empty;
}
