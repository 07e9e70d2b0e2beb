namespace planet_tweaks.Services;

/// <summary>
/// The processor layout: core counts and the affinity masks of the P-cores, E-cores and all cores.
/// </summary>
public sealed class CpuTopologyInfo
{
    public string CpuName { get; init; } = string.Empty;
    public int PhysicalCoreCount { get; init; }
    public int LogicalProcessorCount { get; init; }
    public int PCoreCount { get; init; }
    public int ECoreCount { get; init; }
    public bool IsHybrid { get; init; }
    public long PCoreMask { get; init; }
    public long PhysicalPCoresOnlyMask { get; init; }
    public long ECoreMask { get; init; }
    public long FullMask { get; init; }
}
