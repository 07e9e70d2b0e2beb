namespace planet_tweaks.Services;

/// <summary>
/// One running instance of a grouped process.
/// </summary>
public sealed class ProcessInstanceInfo
{
    public long MemoryBytes { get; set; }
    public double CpuPercentage { get; set; }
}

public sealed class ClosedAppRecord
{
}

public sealed class ProcessLogEntry
{
}
