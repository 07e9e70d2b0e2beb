using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// The user's macros and where they are saved.
/// </summary>
public sealed class MacroManager
{
    public IEnumerable<MacroDefinition> Macros => throw new NotImplementedException();
}
