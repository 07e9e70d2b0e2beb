using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Runs the macros from the keyboard hook.
/// </summary>
public sealed class MacroExecutionService
{
    private static readonly Lazy<MacroExecutionService> _lazy = new(() => new MacroExecutionService());
    public static MacroExecutionService Instance => _lazy.Value;

    /// <summary>
    /// Starts the input hooks when anything needs them (remaps, Snap Tap, crosshair hotkey,
    /// tester, recording, panic key, macros), else lets them stop.
    /// </summary>
    public void EnsureHookStatePublic()
    {
        if (FastInputService.IsHookNeeded(out _)) FastInputService.StartHooks();
        else FastInputService.StopHooksIfIdle();
    }

    private MacroManager? _manager;
    private bool _subscribed;
    private bool _isEnabled = AppSettings.Instance.EnableMacroEngine;
    // Activation keys held down, so auto-repeat downs do not trigger again before the key's up.
    private readonly HashSet<string> _heldKeys = new(StringComparer.OrdinalIgnoreCase);

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            RefreshDemand();
        }
    }

    internal void Attach(MacroManager manager)
    {
        _manager = manager;
        if (!_subscribed)
        {
            FastInputService.KeyInputEvent += OnKeyInput;
            _subscribed = true;
        }
        RefreshDemand();
    }

    internal void OnKeyInput(string key, bool isDown)
    {
        string name = FastInputService.NormalizeKeyName(key);
        lock (_heldKeys)
        {
            // Ups are tracked even while the engine is off, so a key held across a switch is
            // not taken for an auto-repeat afterwards.
            if (!isDown)
            {
                _heldKeys.Remove(name);
                return;
            }
            if (!IsEnabled || FastInputService.IsRecordingKey) return;
            if (!_heldKeys.Add(name)) return;
        }

        var manager = _manager;
        if (manager == null) return;
        foreach (var macro in manager.Macros)
        {
            if (macro.IsEnabled && string.Equals(FastInputService.NormalizeKeyName(macro.ActivationKey), name, StringComparison.OrdinalIgnoreCase))
            {
                manager.Trigger(macro);
            }
        }
    }

    /// <summary>
    /// The hooks are wanted for macros only while the engine is on and a macro is enabled; the
    /// mouse hook only when such a macro starts from a mouse button.
    /// </summary>
    internal void RefreshDemand()
    {
        var enabled = (_manager?.Macros ?? Array.Empty<Domain.MacroDefinition>()).Where(m => m.IsEnabled).ToList();
        bool demand = IsEnabled && enabled.Count > 0;
        FastInputService.MacroHookDemand = demand;
        FastInputService.MacroMouseDemand = demand && enabled.Any(m => FastInputService.IsMouseInput(m.ActivationKey));
    }
}
