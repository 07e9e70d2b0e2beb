namespace planet_tweaks.Services;

/// <summary>
/// Measures and empties the temp and shader-cache folders shown on the Deep Cleaner card.
/// </summary>
public sealed class DeepCleanerService
{
    public Task<JunkScanResult> ScanAsync(IReadOnlyList<JunkCategory>? targets = null) => throw new NotImplementedException();

    public Task<(long FreedBytes, int FilesDeleted)> CleanAsync(IEnumerable<JunkCategory> categories) => throw new NotImplementedException();
}
