using System.Diagnostics;

namespace planet_tweaks.Services;

/// <summary>
/// Lists the user-session processes and ends the selected background ones before a match.
/// </summary>
public sealed class GameBoosterService
{
    // Shell and session processes that keep the desktop alive; ending any of them logs the user
    // out or blanks the screen.
    private static readonly HashSet<string> SessionProcesses = new(StringComparer.OrdinalIgnoreCase)
    {
        "System", "Idle", "Registry", "smss", "csrss", "wininit", "winlogon", "services", "lsass", "svchost",
        "dwm", "explorer", "sihost", "fontdrvhost", "ctfmon", "taskhostw", "conhost", "dllhost", "RuntimeBroker",
        "ShellExperienceHost", "StartMenuExperienceHost", "SearchHost", "TextInputHost", "audiodg", "spoolsv"
    };

    private readonly BoosterSessionState session = new();

    public bool IsEnabled { get; set; }

    /// <summary>
    /// Ends the booster session; the figures of the last boost stay readable.
    /// </summary>
    public void Deactivate() => session.IsActive = false;

    /// <summary>
    /// Processes of this program's own session, one entry per name, largest summed working set
    /// first.
    /// </summary>
    public List<TaskProcessInfo> GetLiveTaskProcessInventory(List<string> excluded)
    {
        using var self = Process.GetCurrentProcess();
        var list = new List<TaskProcessInfo>();
        foreach (var group in SessionSnapshot(self.SessionId).GroupBy(p => p.ProcessName, StringComparer.OrdinalIgnoreCase))
        {
            var procs = group.ToList();
            string name = group.Key;
            bool isApp = procs.Any(p => Safe(() => p.MainWindowHandle != IntPtr.Zero));
            bool isProtected = IsProtected(name) || name.Equals(self.ProcessName, StringComparison.OrdinalIgnoreCase);
            bool isExcluded = excluded.Contains(name, StringComparer.OrdinalIgnoreCase);
            var info = new TaskProcessInfo
            {
                ProcessName = name,
                DisplayName = procs.Select(p => Safe(() => p.MainModule?.FileVersionInfo.FileDescription)).FirstOrDefault(d => !string.IsNullOrWhiteSpace(d)) ?? name,
                WindowTitle = procs.Select(p => Safe(() => p.MainWindowTitle)).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t)) ?? string.Empty,
                ProcessCount = procs.Count,
                MemoryBytes = procs.Sum(p => Safe(() => p.WorkingSet64)),
                IsApp = isApp,
                IsProtected = isProtected,
                IsUserExcluded = isExcluded,
                IsSelectedToClose = !isProtected && !isExcluded && !isApp
            };
            info.Pids.AddRange(procs.Select(p => p.Id));
            list.Add(info);
            foreach (var p in procs) p.Dispose();
        }
        return list.OrderByDescending(x => x.MemoryBytes).ToList();
    }

    /// <summary>
    /// Ends every process of each name in kill that is neither excluded nor protected.
    /// </summary>
    public Task<GameBoostResult> BoostAsync(List<string> kill, List<string> excluded) => Task.Run(() =>
    {
        int sessionId = Process.GetCurrentProcess().SessionId;
        int initial = CountSession(sessionId);
        var terminated = new List<string>();
        var kept = new List<string>();
        long bytesFreed = 0;

        foreach (var name in kill.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!IsEnabled || excluded.Contains(name, StringComparer.OrdinalIgnoreCase) || IsProtected(name) || IsSelf(name))
            {
                kept.Add(name);
                continue;
            }
            var (success, _, bytes) = EndTaskByName(name);
            if (success)
            {
                terminated.Add(name);
                bytesFreed += bytes;
            }
            else kept.Add(name);
        }

        long freedMb = bytesFreed / 1048576;
        if (terminated.Count > 0)
        {
            if (!session.IsActive) session.StartTime = DateTime.Now;
            session.IsActive = true;
            session.ClosedCount += terminated.Count;
            session.ProtectedCount = kept.Count;
            session.MemoryFreedMb += freedMb;
        }
        return new GameBoostResult(initial, CountSession(sessionId), terminated.Count, freedMb, terminated, kept);
    });

    /// <summary>
    /// Kills every process with this name; the bytes are their working sets just before the kill.
    /// </summary>
    public (bool Success, int Count, long BytesFreed) EndTaskByName(string processName)
    {
        int count = 0;
        long bytes = 0;
        foreach (var p in Process.GetProcessesByName(processName))
        {
            using (p)
            {
                try
                {
                    long workingSet = p.WorkingSet64;
                    p.Kill();
                    p.WaitForExit(3000);
                    count++;
                    bytes += workingSet;
                }
                // A process that already exited or is denied to us is simply not counted.
                catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                {
                }
            }
        }
        return (count > 0, count, bytes);
    }

    private static bool IsProtected(string name)
        => SessionProcesses.Contains(name) || CpuAffinityEngine.CompetitiveGames.Contains(name, StringComparer.OrdinalIgnoreCase);

    private static bool IsSelf(string name)
    {
        using var self = Process.GetCurrentProcess();
        return self.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<Process> SessionSnapshot(int sessionId)
    {
        foreach (var p in Process.GetProcesses())
        {
            // Processes that exit while being listed, or whose session cannot be read, are left out.
            if (Safe(() => p.SessionId, -1) == sessionId) yield return p;
            else p.Dispose();
        }
    }

    private static int CountSession(int sessionId)
    {
        int count = 0;
        foreach (var p in SessionSnapshot(sessionId)) { count++; p.Dispose(); }
        return count;
    }

    private static T Safe<T>(Func<T> read, T fallback = default!)
    {
        try { return read(); }
        catch { return fallback; }
    }
}
