namespace planet_tweaks.Services;

/// <summary>
/// The keyboard settings saved before the anti-ghosting fix, so that it can be undone.
/// </summary>
public sealed class AntiGhostingBackupState
{
    public bool IsApplied { get; set; }
    public int? OriginalKeyboardQueueSize { get; set; }
    public string? OriginalStickyFlags { get; set; }
    public string? OriginalToggleFlags { get; set; }
    public Dictionary<string, int> OriginalHidPowerStates { get; set; } = new();
    public DateTime AppliedAtUtc { get; set; }
}
