namespace planet_tweaks.Domain;

/// <summary>
/// A catalogue entry that runs an apply command and an undo command.
/// </summary>
public sealed class Tweak
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public HardwareRequirement Requirement { get; init; } = HardwareRequirement.Any;
}

/// <summary>
/// A catalogue entry that sets one registry value.
/// </summary>
public sealed class TweakDefinition
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
}
