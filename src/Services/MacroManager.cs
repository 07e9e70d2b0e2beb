using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// The user's macros and where they are saved.
/// </summary>
public sealed class MacroManager
{
    public IEnumerable<MacroDefinition> Macros => throw new NotImplementedException();

    public void AddMacro(MacroDefinition macro) => throw new NotImplementedException();
    public void RemoveMacro(Guid id) => throw new NotImplementedException();
    public void Save() => throw new NotImplementedException();
    public bool IsRunning(Guid id) => throw new NotImplementedException();
    public void StopAllMacros() => throw new NotImplementedException();
    internal void Trigger(MacroDefinition macro) => throw new NotImplementedException();
    internal static List<(string Key, int DelayAfterMs)> BuildPass(MacroDefinition macro) => throw new NotImplementedException();
}
