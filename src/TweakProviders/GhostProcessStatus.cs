namespace planet_tweaks.TweakProviders;

/// <summary>
/// One running telemetry or background process as the ghost scanner lists it.
/// </summary>
public sealed class GhostProcessStatus
{
    public string Name { get; init; } = string.Empty;
    public string Cmd { get; init; } = string.Empty;
    public string Folder { get; init; } = string.Empty;
    public string Cpu { get; init; } = string.Empty;
    public string Mem { get; init; } = string.Empty;
}
