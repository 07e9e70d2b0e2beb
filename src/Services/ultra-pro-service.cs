using System.Collections.Generic;

namespace planet_tweaks.Services;

/// <summary>
/// Positional record: equality compares Items by reference, so two profiles with equal tweak lists
/// still differ.
/// </summary>
public sealed record UltraProProfile(
    string Title,
    string Eyebrow,
    string Summary,
    string HardwareSummary,
    OptimizationProfileType ProfileType,
    IReadOnlyList<UltraProItem> Items)
{
    public string Subtitle => throw new NotImplementedException();

    public static Task<UltraProProfile?> GetOptimizedProfileAsync(HardwareProfile hardware, OptimizationProfileType profileType) => throw new NotImplementedException();
}

/// <summary>
/// RequiresRestart defaults to false, so callers omitting it report no restart needed.
/// </summary>
public sealed record UltraProResult(
    bool Success,
    int AppliedCount,
    int TotalCount,
    string Message,
    IReadOnlyList<string> Errors,
    bool RequiresRestart = false);
