/*
 * Holds two data records: one groups every running instance of an executable under a single key,
 * along with its category, protection level and signature state; the other tracks what a booster
 * session closed, protected and freed. The group's totals and badge text are recomputed from its
 * current fields on every read, so adding or removing instances updates them without any refresh
 * call. Whether a group can be selected depends only on its Protection value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace planet_tweaks.Services;

// ---------------------------------------------------------
// PROCESS GROUPING OBJECT
// ---------------------------------------------------------
public sealed class ProcessGroupItem
{
    /// <summary>
    /// GroupKey and ExecutableName are init-only, so a group's identity is fixed once the object is
    /// created, while the descriptive fields below can still be filled in later.
    /// </summary>
    public string GroupKey { get; init; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string ExecutableName { get; init; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public string Publisher { get; set; } = string.Empty;

    public ProcessCategory Category { get; set; } = ProcessCategory.Unknown;
    public ProtectionLevel Protection { get; set; }
    public DigitalSignatureState SignatureState { get; set; } = DigitalSignatureState.Unknown;
    public string ProtectionReason { get; set; } = string.Empty;

    /// <summary>
    /// The list has no setter, so instances are added to or removed from this same list instead of
    /// being replaced.
    /// </summary>
    public List<ProcessInstanceInfo> Instances { get; } = [];

    public bool IsSelected { get; set; }
    public bool IsExpanded { get; set; }

    public System.Windows.Media.ImageSource? IconSource { get; set; }

    // -------------------------------
    // AGGREGATED METRICS
    // -------------------------------
    public int InstanceCount => Instances.Count;

    /// <summary>
    /// Sums the memory of each instance as a long; an empty group yields 0.
    /// </summary>
    public long TotalMemoryBytes => Instances.Sum(x => x.MemoryBytes);

    /// <summary>
    /// Divides by 1024 × 1024 to get megabytes, so 157286400 bytes shows as 150.0.
    /// </summary>
    public double TotalMemoryMb => Math.Round(TotalMemoryBytes / 1048576.0, 1);

    /// <summary>
    /// Rounds the sum of the instances' CPU values, not each value, so 12.31 + 5.02 shows as 17.3.
    /// </summary>
    public double TotalCpuPercentage => Math.Round(Instances.Sum(x => x.CpuPercentage), 1);

    // -------------------------------
    // LOGICAL GATES
    // -------------------------------
    public bool IsProtected => Protection is ProtectionLevel.Locked or ProtectionLevel.Protected;

    /// <summary>
    /// Only Safe groups can be selected, so a group at Review is neither protected nor selectable.
    /// </summary>
    public bool IsSelectable => Protection == ProtectionLevel.Safe;

    /// <summary>
    /// Needs both the Safe level and one of four categories; a Safe game or development tool does
    /// not count.
    /// </summary>
    public bool IsSafeBloat => Protection == ProtectionLevel.Safe
        && (Category == ProcessCategory.Browser || Category == ProcessCategory.ChatCommunication
            || Category == ProcessCategory.Overlay || Category == ProcessCategory.BackgroundApplication);

    // -------------------------------
    // DISPLAY STRINGS
    // -------------------------------
    public string CategoryDisplayName => Category switch
    {
        ProcessCategory.UserApplication    => "USER APPLICATION",
        ProcessCategory.Game               => "GAME",
        ProcessCategory.GameLauncher       => "GAME LAUNCHER",
        ProcessCategory.Browser            => "BROWSER",
        ProcessCategory.ChatCommunication  => "CHAT / COMM",
        ProcessCategory.Development        => "DEVELOPMENT",
        ProcessCategory.Overlay            => "OVERLAY / RECORDING",
        ProcessCategory.BackgroundApplication => "BACKGROUND APP",
        ProcessCategory.WindowsSystem      => "WINDOWS SYSTEM",
        ProcessCategory.WindowsSecurity    => "WINDOWS SECURITY",
        ProcessCategory.DriverHardware     => "DRIVER / HARDWARE",
        ProcessCategory.GpuGraphics        => "GPU / GRAPHICS",
        ProcessCategory.Audio              => "AUDIO SYSTEM",
        ProcessCategory.Network            => "NETWORK SYSTEM",
        _                                  => "UNKNOWN"
    };

    /// <summary>
    /// The first matching arm wins, so a protected game or security group gets its own badge before
    /// the generic protected arm, while a Locked game still shows PROTECTED. The last arm catches
    /// Safe and any other value.
    /// </summary>
    public string ProtectionBadge => (Category, Protection) switch
    {
        (ProcessCategory.Game, ProtectionLevel.Protected)             => "🎮 GAME",
        (ProcessCategory.WindowsSecurity, ProtectionLevel.Protected)  => "🛡 SECURITY",
        (_, ProtectionLevel.Locked)                                   => "🔒 PROTECTED",
        (_, ProtectionLevel.Protected)                                => "🔒 PROTECTED",
        (_, ProtectionLevel.Review)                                   => "⚠ REVIEW",
        _                                                             => "✓ SAFE"
    };

    /// <summary>
    /// Unknown and any unlisted state share the fallback text.
    /// </summary>
    public string SignatureBadge => SignatureState switch
    {
        DigitalSignatureState.MicrosoftSigned  => "Microsoft Signed",
        DigitalSignatureState.TrustedPublisher => "Trusted Publisher",
        DigitalSignatureState.Unsigned         => "Unsigned",
        _                                      => "Unknown Signature"
    };
}

// ---------------------------------------------------------
// BOOSTER SESSION TRACKER
// ---------------------------------------------------------
public sealed class BoosterSessionState
{
    public bool IsActive { get; set; }
    public DateTime StartTime { get; set; }
    public string? ActiveGameDetected { get; set; }
    public int ClosedCount { get; set; }
    public int ProtectedCount { get; set; }
    /// <summary>
    /// Stored as whole megabytes in a long, unlike the rounded double MB values on the groups.
    /// </summary>
    public long MemoryFreedMb { get; set; }
    public List<ClosedAppRecord> ClosedApps { get; } = [];
    public List<ProcessLogEntry> SessionLogs { get; } = [];
}
