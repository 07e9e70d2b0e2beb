namespace planet_tweaks;

/// <summary>
/// One Start-menu checklist group of the Debloat page, with the package name fragments it covers.
/// </summary>
public sealed class StartMenuDebloatItem
{
    public string DisplayName { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string Impact { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public IReadOnlyList<string> PackagePatterns { get; set; } = Array.Empty<string>();
}
