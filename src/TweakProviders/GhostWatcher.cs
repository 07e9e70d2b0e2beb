using System.Diagnostics;
using System.Management;

namespace planet_tweaks.TweakProviders;

/// <summary>
/// Finds the running telemetry scanners and background app processes, and ends the telemetry ones.
/// </summary>
public sealed class GhostWatcher
{
    // Windows telemetry scanners that run on their own schedule.
    private static readonly (string Process, string Name)[] Telemetry =
    {
        ("CompatTelRunner", "Compatibility Telemetry Runner"),
        ("DeviceCensus", "Device Census Telemetry")
    };

    // Background apps; each display name carries the word the page sorts them by.
    private static readonly (string Process, string Name)[] BackgroundApps =
    {
        ("GameBar", "Xbox Game Bar"),
        ("GameBarFTServer", "Xbox Game Bar Server"),
        ("msedge", "Microsoft Edge"),
        ("AppInstaller", "App Installer"),
        ("Widgets", "Windows Widgets"),
        ("WidgetService", "Windows Widgets Service")
    };

    private List<GhostProcessStatus> statuses = new();

    /// <summary>
    /// Re-reads the watched processes and returns them, one entry per process name.
    /// </summary>
    public List<GhostProcessStatus> GetCurrentStatuses()
    {
        Refresh();
        return statuses;
    }

    public void Refresh()
    {
        var found = new List<GhostProcessStatus>();
        foreach (var (process, name) in Telemetry.Concat(BackgroundApps))
        {
            var running = Process.GetProcessesByName(process);
            if (running.Length == 0) continue;
            double cpuSeconds = 0;
            long memory = 0;
            foreach (var p in running)
            {
                using (p)
                {
                    try
                    {
                        cpuSeconds += p.TotalProcessorTime.TotalSeconds;
                        memory += p.WorkingSet64;
                    }
                    // One that exits or is denied to us adds nothing to the totals.
                    catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception) { }
                }
            }
            var (cmd, exePath) = ReadCommandLine(process);
            found.Add(new GhostProcessStatus
            {
                Name = running.Length > 1 ? $"{name} ×{running.Length}" : name,
                Cmd = cmd,
                Folder = System.IO.Path.GetDirectoryName(exePath) ?? string.Empty,
                Cpu = $"{cpuSeconds:0.0}s",
                Mem = $"{memory / 1048576.0:0.0} MB"
            });
        }
        statuses = found;
    }

    /// <summary>
    /// Ends every running telemetry scanner.
    /// </summary>
    public void KillTelemetryNow()
    {
        foreach (var (process, _) in Telemetry)
        {
            foreach (var p in Process.GetProcessesByName(process))
            {
                using (p)
                {
                    try { p.Kill(); }
                    catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception) { }
                }
            }
        }
    }

    /// <summary>
    /// The first instance's command line and path from WMI; empty when WMI cannot be read.
    /// </summary>
    private static (string Cmd, string Path) ReadCommandLine(string process)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT CommandLine, ExecutablePath FROM Win32_Process WHERE Name = '{process}.exe'");
            foreach (ManagementObject mo in searcher.Get())
            {
                using (mo)
                    return (mo["CommandLine"] as string ?? string.Empty, mo["ExecutablePath"] as string ?? string.Empty);
            }
        }
        catch (ManagementException) { }
        return (string.Empty, string.Empty);
    }
}
