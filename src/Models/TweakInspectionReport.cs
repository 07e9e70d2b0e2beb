namespace planet_tweaks.Models;

/// <summary>
/// The result of one inspector scan: the changed values and how many locations were read.
/// </summary>
public sealed record TweakInspectionReport(List<DetectedTweak> DetectedTweaks, int TotalCheckedLocations);
