namespace planet_tweaks.Services;

/// <summary>
/// Runs the macros from the keyboard hook.
/// </summary>
public sealed class MacroExecutionService
{
    public static MacroExecutionService Instance => throw new NotImplementedException();

    public void EnsureHookStatePublic() => throw new NotImplementedException();
}
