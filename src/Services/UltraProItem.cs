namespace planet_tweaks.Services;

/// <summary>
/// One entry of an Ultimate Pro Tweak pack, wrapping a catalogue Tweak or TweakDefinition.
/// </summary>
public sealed record UltraProItem(string Name, string Category, string Description, Domain.RiskLevel Risk, object? TweakObject, bool IsSupported)
{
    public string Title => throw new NotImplementedException();
    public string RiskLevel => throw new NotImplementedException();
    public bool Selected => throw new NotImplementedException();
    public string? ApplyCmd => throw new NotImplementedException();
    public string? UndoCmd => throw new NotImplementedException();
    public string? RegistryPath => throw new NotImplementedException();
}
