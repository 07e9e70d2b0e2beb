namespace planet_tweaks.Services;

/// <summary>
/// Tells which catalogue titles get the "NEW" badge on their tweak cards.
/// </summary>
public static class NewFeatureBadgeService
{
    private static readonly HashSet<string> NewTitles = new(StringComparer.OrdinalIgnoreCase)
    {
        "Disable Windows Copilot",
        "Disable Windows Recall Snapshot Tracking",
        "Disable Background Raw Mouse Throttle (50Hz Cap)",
        "Global Timer Resolution Requests (Windows 11)",
        "Disable TCP Pacing (ExitLag Packet Flow)"
    };

    public static bool IsTweakNew(string title) => NewTitles.Contains(title);
}
