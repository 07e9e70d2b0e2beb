using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace planet_tweaks.Domain;

/// <summary>
/// A catalogue entry that runs an apply command and an undo command.
/// </summary>
public sealed class Tweak
{
    public Tweak(string title, string description, string category, string risk, bool isSupported, string applyCmd, string undoCmd, string registryPath, bool requiresRestart, HardwareRequirement requirement)
    {
        Title = title;
        Description = description;
        Category = category;
        // "Advanced" and any unknown text are not RiskLevel names, so they fall back to High.
        Risk = Enum.TryParse<RiskLevel>(risk, true, out var parsed) && Enum.IsDefined(parsed) ? parsed : RiskLevel.High;
        IsSupported = isSupported;
        ApplyCmd = applyCmd;
        UndoCmd = undoCmd;
        RegistryPath = registryPath;
        RequiresRestart = requiresRestart;
        Requirement = requirement;
        Id = Regex.Replace(title.ToLowerInvariant(), "[^a-z0-9]+", "-");
    }

    /// <summary>Defaults to the lower-case title with each non-alphanumeric run replaced by "-".</summary>
    public string Id { get; init; }
    public string Title { get; }
    public string Description { get; }
    public string Category { get; }
    public RiskLevel Risk { get; }
    public bool IsSupported { get; }
    public string ApplyCmd { get; }
    public string UndoCmd { get; }
    public string RegistryPath { get; }
    public bool RequiresRestart { get; }
    public HardwareRequirement Requirement { get; }

    // Optional live check: the value read at RegistryPath to tell whether the tweak is applied.
    public string? RegistryValueName { get; init; }
    public object? AppliedValue { get; init; }
    /// <summary>Null means the value is absent on stock Windows.</summary>
    public object? StockValue { get; init; }
    public RegistryValueKind ValueKind { get; init; } = RegistryValueKind.DWord;

    // Optional live check of a command tweak: a read-only command, and the test of its output that
    // tells whether the tweak is applied.
    public string? CheckCmd { get; init; }
    public Func<string, bool>? IsApplied { get; init; }
}

/// <summary>
/// A catalogue entry that sets one registry value.
/// </summary>
public sealed class TweakDefinition
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    public RiskLevel Risk { get; init; }
    public bool IsSupported { get; init; }
    public HardwareRequirement Requirement { get; init; } = HardwareRequirement.Any;
    public bool RequiresRestart { get; init; }
    public string Title => Name;

    // Live check: the registry value this definition sets.
    public string RegistryPath { get; init; } = string.Empty;
    public string? RegistryValueName { get; init; }
    public object? AppliedValue { get; init; }
    /// <summary>Null means the value is absent on stock Windows.</summary>
    public object? StockValue { get; init; }
    public RegistryValueKind ValueKind { get; init; } = RegistryValueKind.DWord;
}
