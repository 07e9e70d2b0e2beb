namespace planet_tweaks.Services;

/// <summary>
/// A release on the update server: title, version, date, notes and the two installer addresses.
/// </summary>
public sealed class UpdateInfo
{
    public string Title { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string? ReleaseDate { get; set; }
    public string? ReleaseNotes { get; set; }
    public string DownloadUrl { get; set; } = string.Empty;
    public string NovaDownloadUrl { get; set; } = string.Empty;
}
