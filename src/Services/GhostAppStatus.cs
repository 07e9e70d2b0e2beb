namespace planet_tweaks.Services;

/// <summary>
/// The scan result for one ghost app: its state and the processes and services found.
/// </summary>
public sealed class GhostAppStatus
{
    public GhostAppDefinition Definition { get; init; } = new();
    public GhostAppState State { get; set; }
    public List<string> ActiveProcesses { get; init; } = new();
    public List<string> DetectedServices { get; init; } = new();
}
