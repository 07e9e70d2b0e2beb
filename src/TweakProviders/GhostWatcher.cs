namespace planet_tweaks.TweakProviders;

/// <summary>
/// Finds the running telemetry scanners and background app processes, and ends the telemetry ones.
/// </summary>
public sealed class GhostWatcher
{
    public List<GhostProcessStatus> GetCurrentStatuses() => throw new NotImplementedException();

    public void Refresh() => throw new NotImplementedException();

    public void KillTelemetryNow() => throw new NotImplementedException();
}
