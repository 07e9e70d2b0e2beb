using System.Collections.Generic;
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
    public static PreLaunchService Instance => throw new NotImplementedException();

    public PreLaunchService(string configPath)
    {
        throw new NotImplementedException();
    }

    public PreLaunchConfig Config { get; private set; } = new();

    public int HiddenVaultCount => throw new NotImplementedException();

    public void Save() => throw new NotImplementedException();

    public void HideCloseApp(string procKey, string displayName) => throw new NotImplementedException();

    public void HideOpenItem(PreLaunchOpenItem item) => throw new NotImplementedException();

    public void RestoreHiddenOpenItem(PreLaunchOpenItem item) => throw new NotImplementedException();

    public static string NormalizeAppIdentity(string name) => throw new NotImplementedException();

    public Task<PreLaunchExecutionResult> ExecuteRoutineAsync() => throw new NotImplementedException();
}
