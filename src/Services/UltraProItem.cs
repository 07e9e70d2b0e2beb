using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// One entry of an Ultimate Pro Tweak pack, wrapping a catalogue Tweak or TweakDefinition.
/// </summary>
public sealed record UltraProItem(string Name, string Category, string Description, Domain.RiskLevel Risk, object? TweakObject, bool IsSupported)
{
    public string Title => Name;
    public string RiskLevel => Risk.ToString();
    public bool Selected => IsSupported;
    public string? ApplyCmd => (TweakObject as Tweak)?.ApplyCmd;
    public string? UndoCmd => (TweakObject as Tweak)?.UndoCmd;
    public string? RegistryPath => (TweakObject as Tweak)?.RegistryPath ?? (TweakObject as TweakDefinition)?.RegistryPath;
}
