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

    public bool IsEnabled
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    internal void Attach(MacroManager manager) => throw new NotImplementedException();
    internal void OnKeyInput(string key, bool isDown) => throw new NotImplementedException();
    internal void RefreshDemand() => throw new NotImplementedException();
}
