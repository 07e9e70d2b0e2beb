namespace planet_tweaks;

/// <summary>
/// One preinstalled Store (AppX) package the Debloat page can remove.
/// </summary>
public sealed class DebloatAppModel
{
    public string PackageName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string Impact { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool IsRecommended { get; set; }

    /// <summary>
    /// The wildcard form of PackageName, as Get-AppxPackage takes it.
    /// </summary>
    public string PackagePattern => "*" + PackageName + "*";
}
