namespace TorveVia.Toolkit.Models;

/// <summary>
/// One payload file of a package: where it lies in the package and where it is deployed.
/// </summary>
public sealed class PackageFileManifest
{
    public PackageFileTarget Target { get; set; }
    public string SourcePath { get; set; } = string.Empty;
    public string TargetPath { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public bool Required { get; set; } = true;
}
