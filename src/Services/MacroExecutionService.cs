namespace planet_tweaks.Services;

/// <summary>
/// Runs the macros from the keyboard hook.
/// </summary>
public sealed class MacroExecutionService
{
    public static MacroExecutionService Instance => throw new NotImplementedException();

    public void EnsureHookStatePublic() => throw new NotImplementedException();

    public bool IsEnabled
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    internal void Attach(MacroManager manager) => throw new NotImplementedException();
    internal void OnKeyInput(string key, bool isDown) => throw new NotImplementedException();
    internal void RefreshDemand() => throw new NotImplementedException();
}
