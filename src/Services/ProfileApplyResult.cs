namespace planet_tweaks.Services;

public sealed record ProfileApplyResult(bool Success, string ProfileName, int AppliedCount, int SkippedCount, List<string> SkippedReasons, bool RestorePointCreated, string? Error = null);
