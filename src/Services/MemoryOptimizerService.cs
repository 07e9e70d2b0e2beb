namespace planet_tweaks.Services;

/// <summary>
/// Trims process working sets and purges the standby list to free RAM.
/// </summary>
public static class MemoryOptimizerService
{
    public static Task<MemoryPurgeResult> PurgeMemoryAsync() => throw new NotImplementedException();
}
