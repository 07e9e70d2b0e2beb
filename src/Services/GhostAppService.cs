using System.Diagnostics;
using Microsoft.Win32;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Scans, freezes to demand-start, restores and kills the known ghost apps.
/// </summary>
public static class GhostAppService
{
    public static IRegistryStore Store { get; set; } = new RegistryStore();

    /// <summary>
    /// A service is installed when its Start value exists; 2 means it boots with Windows.
    /// </summary>
    public static Task<List<GhostAppStatus>> ScanGhostAppsAsync() => Task.Run(() =>
    {
        var results = new List<GhostAppStatus>();
        foreach (var definition in GhostAppDefinition.All)
        {
            var status = new GhostAppStatus { Definition = definition };
            bool autoStart = false;
            foreach (var svc in definition.ServiceNames)
            {
                object? start = Store.Read(RegistryHive.LocalMachine, $@"SYSTEM\CurrentControlSet\Services\{svc}", "Start");
                if (start is null) continue;
                status.DetectedServices.Add(svc);
                if (start is int value && value == 2) autoStart = true;
            }
            foreach (var name in definition.ProcessNames)
            {
                var running = Process.GetProcessesByName(name);
                if (running.Length > 0) status.ActiveProcesses.Add(name);
                foreach (var p in running) p.Dispose();
            }
            status.State = autoStart || status.ActiveProcesses.Count > 0
                ? GhostAppState.RunningGhost
                : status.DetectedServices.Count > 0 ? GhostAppState.OptimizedDemand : GhostAppState.NotInstalled;
            results.Add(status);
        }
        return results;
    });

    /// <summary>
    /// Sets each installed service to demand start and stops it, then ends the app's processes.
    /// </summary>
    public static async Task FreezeAppAsync(GhostAppDefinition definition)
    {
        foreach (var svc in InstalledServices(definition))
        {
            await ServicePatcherService.SetServiceStartTypeAsync(svc, 3);
            await ServicePatcherService.StopServiceAsync(svc);
        }
        await KillAppProcessesAsync(definition);
    }

    public static async Task RestoreAppAsync(GhostAppDefinition definition)
    {
        foreach (var svc in InstalledServices(definition))
            await ServicePatcherService.SetServiceStartTypeAsync(svc, 2);
    }

    /// <summary>
    /// Freezes every app the scan finds in the RunningGhost state and returns how many froze; an
    /// app that sc.exe refuses (no elevation) or whose process cannot be ended is passed over.
    /// </summary>
    public static async Task<int> FreezeAllDetectedAsync()
    {
        int count = 0;
        foreach (var status in await ScanGhostAppsAsync())
        {
            if (status.State != GhostAppState.RunningGhost) continue;
            try
            {
                await FreezeAppAsync(status.Definition);
                count++;
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
            {
            }
        }
        return count;
    }

    public static Task KillAppProcessesAsync(GhostAppDefinition definition) => Task.Run(() => Kill(definition, false));

    /// <summary>
    /// Like KillAppProcessesAsync, but also ends the child processes each one started.
    /// </summary>
    public static Task ForceKillAppAsync(GhostAppDefinition definition) => Task.Run(() => Kill(definition, true));

    private static List<string> InstalledServices(GhostAppDefinition definition)
        => definition.ServiceNames
            .Where(svc => Store.Read(RegistryHive.LocalMachine, $@"SYSTEM\CurrentControlSet\Services\{svc}", "Start") is not null)
            .ToList();

    private static void Kill(GhostAppDefinition definition, bool entireTree)
    {
        foreach (var name in definition.ProcessNames)
        {
            foreach (var p in Process.GetProcessesByName(name))
            {
                using (p)
                {
                    // A process that exits between listing and the kill needs no kill.
                    try { p.Kill(entireTree); }
                    catch (InvalidOperationException) { }
                }
            }
        }
    }
}
