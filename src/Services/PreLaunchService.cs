using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace planet_tweaks.Services;

public sealed class PreLaunchOpenItem
{
    public string Name { get; set; } = string.Empty;
    public string TargetPath { get; set; } = string.Empty;
    public string Category { get; set; } = "Shortcut";
}

public sealed class PreLaunchHiddenCloseItem
{
    public string ProcessName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}

public sealed class PreLaunchConfig
{
    /// <summary>
    /// Entries are plain strings here, unlike the hidden close list, which pairs a process name
    /// with a display name.
    /// </summary>
    public List<string> AppsToClose { get; set; } = new();
    public List<PreLaunchOpenItem> ItemsToOpen { get; set; } = new();
    public List<PreLaunchOpenItem> HiddenOpenItems { get; set; } = new();
    public List<PreLaunchHiddenCloseItem> HiddenCloseApps { get; set; } = new();
    /// <summary>
    /// Defaults to true, so a config with no stored value still has this enabled.
    /// </summary>
    public bool LockTimer05ms { get; set; } = true;
}

/// <summary>
/// Counts of closed and opened items with a summary, returned once a profile run finishes.
/// </summary>
public sealed record PreLaunchExecutionResult(
    int ClosedCount,
    int OpenedCount,
    bool TimerLocked,
    string Summary);

/// <summary>
/// Keeps the pre-launch routine (apps to close, items to open, timer lock) and runs it.
/// </summary>
public sealed class PreLaunchService
{
    private static readonly Lazy<PreLaunchService> _lazy = new(() => new PreLaunchService(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "prelaunch.json")));
    public static PreLaunchService Instance => _lazy.Value;

    private readonly string _configPath;

    /// <summary>
    /// A missing, unreadable or null file leaves the defaults in place.
    /// </summary>
    public PreLaunchService(string configPath)
    {
        _configPath = configPath;
        try
        {
            if (File.Exists(configPath))
                Config = JsonSerializer.Deserialize<PreLaunchConfig>(File.ReadAllText(configPath)) ?? new();
        }
        catch { }
    }

    public PreLaunchConfig Config { get; private set; } = new();

    public int HiddenVaultCount => Config.HiddenCloseApps.Count + Config.HiddenOpenItems.Count;

    /// <summary>
    /// Write failures are ignored, so the routine then lasts only for this session.
    /// </summary>
    public void Save()
    {
        try
        {
            var dir = Path.GetDirectoryName(_configPath);
            if (!string.IsNullOrWhiteSpace(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_configPath, JsonSerializer.Serialize(Config, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    public void HideCloseApp(string procKey, string displayName)
    {
        Config.AppsToClose.RemoveAll(a => a.Equals(procKey, StringComparison.OrdinalIgnoreCase));
        if (!Config.HiddenCloseApps.Any(h => h.ProcessName.Equals(procKey, StringComparison.OrdinalIgnoreCase)))
            Config.HiddenCloseApps.Add(new PreLaunchHiddenCloseItem { ProcessName = procKey, DisplayName = displayName });
        Save();
    }

    public void HideOpenItem(PreLaunchOpenItem item)
    {
        Config.ItemsToOpen.RemoveAll(i => SameItem(i, item));
        if (!Config.HiddenOpenItems.Any(i => SameItem(i, item)))
            Config.HiddenOpenItems.Add(item);
        Save();
    }

    public void RestoreHiddenOpenItem(PreLaunchOpenItem item)
    {
        Config.HiddenOpenItems.RemoveAll(i => SameItem(i, item));
        Save();
    }

    // The same path, or the same app under another shortcut name, counts as one item, as in the
    // page's checkboxes.
    private static bool SameItem(PreLaunchOpenItem a, PreLaunchOpenItem b) =>
        a.TargetPath.Equals(b.TargetPath, StringComparison.OrdinalIgnoreCase) || NormalizeAppIdentity(a.Name) == NormalizeAppIdentity(b.Name);

    /// <summary>
    /// "Discord - Shortcut.lnk", "discord.exe" and "Discord" all give "discord".
    /// </summary>
    public static string NormalizeAppIdentity(string name)
    {
        string s = (name ?? string.Empty).Trim();
        foreach (var ext in new[] { ".lnk", ".url", ".exe" })
            if (s.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) s = s[..^ext.Length];
        s = s.Replace(" - Shortcut", string.Empty, StringComparison.OrdinalIgnoreCase);
        return new string(s.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
    }

    /// <summary>
    /// Runs off the UI thread: ends every process of the listed apps, shell-starts each item whose
    /// target exists and, when set, locks the 0.5 ms timer. A failure on one item skips only it.
    /// </summary>
    public Task<PreLaunchExecutionResult> ExecuteRoutineAsync() => Task.Run(() =>
    {
        var cfg = Config;
        int closed = 0, opened = 0;
        foreach (string key in cfg.AppsToClose.ToList())
        {
            string name = key.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? key[..^4] : key;
            foreach (var proc in Process.GetProcessesByName(name))
            {
                try
                {
                    proc.Kill();
                    closed++;
                }
                catch { }
                finally { proc.Dispose(); }
            }
        }

        foreach (var item in cfg.ItemsToOpen.ToList())
        {
            if (!File.Exists(item.TargetPath) && !Directory.Exists(item.TargetPath)) continue;
            try
            {
                using var started = Process.Start(new ProcessStartInfo(item.TargetPath) { UseShellExecute = true });
                opened++;
            }
            catch { }
        }

        bool locked = false;
        if (cfg.LockTimer05ms)
        {
            try
            {
                TimerResolutionService.Instance.Lock05ms();
                locked = TimerResolutionService.Instance.IsLocked05ms;
            }
            catch { }
        }

        string summary = $"Pre-Launch done: closed {closed} app process(es), opened {opened} item(s)" + (locked ? ", 0.5ms timer locked." : ".");
        return new PreLaunchExecutionResult(closed, opened, locked, summary);
    });
}
