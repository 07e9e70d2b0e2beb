using System.Collections.Generic;
using planet_tweaks.TweakProviders;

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
    public string Subtitle => Summary;

    /// <summary>
    /// The same pack built over the built-in catalogue, with no system snapshot; null when no
    /// item of it is supported on this hardware.
    /// </summary>
    public static Task<UltraProProfile?> GetOptimizedProfileAsync(HardwareProfile hardware, OptimizationProfileType profileType) => Task.Run(() =>
    {
        var profile = UltraProTweaksService.BuildProfile(BuiltInTweakCatalog.CreateTweaks(hardware), BuiltInTweakCatalog.CreateDefinitions(hardware), hardware, profileType, null);
        return profile.Items.Any(i => i.IsSupported) ? profile : null;
    });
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
