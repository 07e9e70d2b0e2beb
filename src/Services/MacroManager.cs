using System.IO;
using System.Text.Json;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// The user's macros and where they are saved.
/// </summary>
public sealed class MacroManager
{
    private static readonly string MacrosPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "macros.json");

    private readonly object _lock = new();
    private readonly List<MacroDefinition> _macros;
    // One cancellation source per running macro; a run removes its own entry when it ends.
    private readonly Dictionary<Guid, CancellationTokenSource> _runs = new();

    public MacroManager()
    {
        _macros = Load();
        foreach (var macro in _macros) macro.ValidateDelay();
        MacroExecutionService.Instance.Attach(this);
    }

    /// <summary>
    /// A copy of the list, so the hook thread can walk it while the page edits the macros.
    /// </summary>
    public IReadOnlyList<MacroDefinition> Macros
    {
        get { lock (_lock) return _macros.ToArray(); }
    }

    private static List<MacroDefinition> Load()
    {
        try
        {
            if (File.Exists(MacrosPath))
            {
                var loaded = JsonSerializer.Deserialize<List<MacroDefinition>>(File.ReadAllText(MacrosPath));
                return loaded?.OfType<MacroDefinition>().ToList() ?? new List<MacroDefinition>();
            }
        }
        catch
        {
            // A corrupt file starts an empty list; the next save overwrites it.
        }
        return new List<MacroDefinition>();
    }

    /// <summary>
    /// Replaces the macro with the same Id, or appends it, and saves.
    /// </summary>
    public void AddMacro(MacroDefinition macro)
    {
        macro.ValidateDelay();
        lock (_lock)
        {
            int index = _macros.FindIndex(m => m.Id == macro.Id);
            if (index >= 0) _macros[index] = macro;
            else _macros.Add(macro);
        }
        Save();
    }

    public void RemoveMacro(Guid id)
    {
        Stop(id);
        lock (_lock) _macros.RemoveAll(m => m.Id == id);
        Save();
    }

    /// <summary>
    /// Writes macros.json, then lets the hooks follow the new set of enabled macros.
    /// </summary>
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MacrosPath)!);
            File.WriteAllText(MacrosPath, JsonSerializer.Serialize(Macros, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch
        {
            // The list in memory stays in force when the file cannot be written.
        }
        MacroExecutionService.Instance.RefreshDemand();
        MacroExecutionService.Instance.EnsureHookStatePublic();
    }

    public bool IsRunning(Guid id)
    {
        lock (_lock) return _runs.ContainsKey(id);
    }

    public void StopAllMacros()
    {
        CancellationTokenSource[] runs;
        lock (_lock)
        {
            runs = _runs.Values.ToArray();
            _runs.Clear();
        }
        // Cancelled outside the lock: a run may end inline on this thread and take the lock.
        foreach (var run in runs) run.Cancel();
    }

    private void Stop(Guid id)
    {
        CancellationTokenSource? run;
        lock (_lock) _runs.Remove(id, out run);
        run?.Cancel();
    }

    /// <summary>
    /// A toggle macro starts or stops its endless loop; any other macro runs RepeatCount passes
    /// unless it is already running.
    /// </summary>
    internal void Trigger(MacroDefinition macro)
    {
        if (macro.IsToggleMode && IsRunning(macro.Id))
        {
            Stop(macro.Id);
            return;
        }
        var cts = new CancellationTokenSource();
        lock (_lock)
        {
            if (_runs.ContainsKey(macro.Id)) return;
            macro.ValidateDelay();
            _runs[macro.Id] = cts;
        }
        _ = Task.Run(() => RunAsync(macro, cts));
    }

    private async Task RunAsync(MacroDefinition macro, CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            for (int pass = 0; macro.IsToggleMode || pass < macro.RepeatCount; pass++)
            {
                foreach (var (key, delayAfterMs) in BuildPass(macro))
                {
                    token.ThrowIfCancellationRequested();
                    FastInputService.SendKeyDown(key);
                    FastInputService.SendKeyDelayed(key, false, macro.KeyHoldMs);
                    await Task.Delay(macro.KeyHoldMs + delayAfterMs, token);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            lock (_lock)
            {
                if (_runs.TryGetValue(macro.Id, out var current) && current == cts) _runs.Remove(macro.Id);
            }
        }
    }

    /// <summary>
    /// One pass: the sequence steps with their delays, or the action key when there are none,
    /// then the reset key if one is set.
    /// </summary>
    internal static List<(string Key, int DelayAfterMs)> BuildPass(MacroDefinition macro)
    {
        var pass = macro.SequenceSteps is { Count: > 0 } steps
            ? steps.Select(s => (s.Key, s.DelayMs)).ToList()
            : new List<(string Key, int DelayAfterMs)> { (macro.ActionKey, macro.DelayMs) };
        if (!string.IsNullOrWhiteSpace(macro.ResetKey)) pass.Add((macro.ResetKey, macro.SecondaryDelayMs));
        return pass;
    }
}
