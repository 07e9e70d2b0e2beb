namespace planet_tweaks;

/// <summary>
/// The phase of the Latency Lab reaction test: idle, waiting for green, or green and timing.
/// </summary>
public enum LatencyTestState
{
    Idle,
    Waiting,
    Ready
}
