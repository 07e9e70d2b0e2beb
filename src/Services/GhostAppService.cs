namespace planet_tweaks.Services;

/// <summary>
/// Scans, freezes to demand-start, restores and kills the known ghost apps.
/// </summary>
public static class GhostAppService
{
    public static Task<List<GhostAppStatus>> ScanGhostAppsAsync() => throw new NotImplementedException();

    public static Task FreezeAppAsync(GhostAppDefinition definition) => throw new NotImplementedException();

    public static Task RestoreAppAsync(GhostAppDefinition definition) => throw new NotImplementedException();

    public static Task<int> FreezeAllDetectedAsync() => throw new NotImplementedException();

    public static Task KillAppProcessesAsync(GhostAppDefinition definition) => throw new NotImplementedException();

    public static Task ForceKillAppAsync(GhostAppDefinition definition) => throw new NotImplementedException();
}
