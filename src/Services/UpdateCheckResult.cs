namespace planet_tweaks.Services;

/// <summary>
/// The answer of an update check, in both shapes its callers read.
/// </summary>
public sealed class UpdateCheckResult
{
    public bool HasUpdate { get; init; }
    public UpdateInfo? Info { get; init; }
    public string? Message { get; init; }

    public bool isUpdateAvailable { get; init; }
    public string latestTagName { get; init; } = string.Empty;
    public string? publishedDate { get; init; }
    public string? releaseNotes { get; init; }
}
