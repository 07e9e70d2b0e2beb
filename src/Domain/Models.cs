/*
 * Plain data types: a crosshair's drawing settings with a field-by-field copy, a device entry
 * whose labels are computed from its mutable fields, a progress record for applying a profile, and
 * a profile bundling tweak ids, macros, input-timing values, mode strings and the source machine's
 * hardware details. The types hold no logic beyond defaults and derived labels, so callers set and
 * read them directly.
 */
using System;
using System.Collections.Generic;

namespace planet_tweaks.Domain;

public sealed class CrosshairConfig
{
    public string Name { get; set; } = "Custom Reticle";
    public string Style { get; set; } = "Cross";
    public string ColorHex { get; set; } = "#10B981";
    public double Size { get; set; } = 10.0;
    public double Thickness { get; set; } = 2.0;
    public double Gap { get; set; } = 5.0;
    public bool ShowDot { get; set; } = true;
    public double DotSize { get; set; } = 3.0;
    public double Opacity { get; set; } = 1.0;
    public bool ShowOutline { get; set; } = true;
    public string OutlineColorHex { get; set; } = "#000000";
    public double OutlineThickness { get; set; } = 1.5;
    public double RotationAngle { get; set; } = 0.0;
    public bool IsVisible { get; set; } = false;

    /// <summary>
    /// Copies all fourteen properties by hand; a property added to the class must also be added
    /// here, or clones silently get its default value instead.
    /// </summary>
    public CrosshairConfig Clone() => new()
    {
        Name = this.Name,
        Style = this.Style,
        ColorHex = this.ColorHex,
        Size = this.Size,
        Thickness = this.Thickness,
        Gap = this.Gap,
        ShowDot = this.ShowDot,
        DotSize = this.DotSize,
        Opacity = this.Opacity,
        ShowOutline = this.ShowOutline,
        OutlineColorHex = this.OutlineColorHex,
        OutlineThickness = this.OutlineThickness,
        RotationAngle = this.RotationAngle,
        IsVisible = this.IsVisible
    };
}

public sealed class MsiDevice
{
    /// <summary>
    /// The required init-only members must be supplied in the object initializer and cannot change
    /// afterwards, while MsiSupported and DevicePriority stay settable so a device can be updated
    /// in place.
    /// </summary>
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string DeviceClass { get; init; }
    public required string RegistryPath { get; init; }
    public bool MsiSupported { get; set; }
    public int DevicePriority { get; set; }
    public bool IsRecommended { get; init; }
    
    /// <summary>
    /// Computed on every read, so it follows later changes to DevicePriority; 0, negative numbers
    /// and anything above 3 all show "Undefined".
    /// </summary>
    public string PriorityLabel => DevicePriority switch
    {
        3 => "High (Optimal)",
        2 => "Normal",
        1 => "Low",
        _ => "Undefined"
    };

    public string StatusLabel => MsiSupported ? "MSI Mode (Active)" : "Line-Based Interrupt (Legacy)";
}

/// <summary>
/// SkippedCount defaults to 0, so callers that skip nothing can omit it.
/// </summary>
public sealed record ProfileApplyProgress(int CurrentStep, int TotalSteps, double Percentage, string StatusMessage, int SkippedCount = 0);

public sealed class PlanetProfile
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Competitive Esports Profile";
    public string Description { get; set; } = "Optimized registry tweaks, FilterKeys, and latency settings.";
    public string AuthorGamerTag { get; set; } = "PlanetGamer";
    public string AuthorAvatarId { get; set; } = "planet";
    /// <summary>
    /// Set once, when the object is constructed, in UTC.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string AppVersion { get; set; } = "2.2.0";
    /// <summary>
    /// The lists start empty rather than null, so a new profile can be appended to at once.
    /// </summary>
    public List<string> AppliedTweakIds { get; set; } = new();
    public List<string> AppliedTweakTitles { get; set; } = new();
    public List<MacroDefinition> Macros { get; set; } = new();
    public bool ConfigureFilterKeys { get; set; } = true;
    public int FilterKeysDelayMs { get; set; } = 150;
    public int FilterKeysRepeatMs { get; set; } = 25;
    public uint FilterKeysFlags { get; set; } = 0x1B;
    public int FilterKeysBounceMs { get; set; } = 0;
    public string ThemeId { get; set; } = "mocha";
    public bool AutoLockTimerResolution { get; set; } = true;
    public bool LowRamMode { get; set; } = false;
    public string SourceGpuName { get; set; } = string.Empty;
    public string SourceCpuName { get; set; } = string.Empty;
    public bool SourceIsLaptop { get; set; } = false;
    public double SourceRamGb { get; set; } = 16.0;
    public string SpeedMode { get; set; } = "none";
    public string BufferMode { get; set; } = "none";
    public string SsdMode { get; set; } = "none";
    public string RestartMode { get; set; } = "none";
    public string WiFiSsid { get; set; } = string.Empty;
    public string WiFiKey { get; set; } = string.Empty;
}
