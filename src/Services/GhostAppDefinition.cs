namespace planet_tweaks.Services;

/// <summary>
/// One known "ghost" app: its card texts and the services and processes it leaves running.
/// </summary>
public sealed class GhostAppDefinition
{
    public string Icon { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string ImpactDescription { get; init; } = string.Empty;
    public List<string> ServiceNames { get; init; } = new();
    public List<string> ProcessNames { get; init; } = new();
}
