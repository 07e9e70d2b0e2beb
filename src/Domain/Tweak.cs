using Microsoft.Win32;

namespace planet_tweaks.Domain;

/// <summary>
/// A catalogue entry that runs an apply command and an undo command.
/// </summary>
public sealed class Tweak
{
    public Tweak(string title, string description, string category, string risk, bool isSupported, string applyCmd, string undoCmd, string registryPath, bool requiresRestart, HardwareRequirement requirement)
    {
        throw new NotImplementedException();
    }

    public string Id { get; init; } = string.Empty;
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
    public string Title => throw new NotImplementedException();

    // Live check: the registry value this definition sets.
    public string RegistryPath { get; init; } = string.Empty;
    public string? RegistryValueName { get; init; }
    public object? AppliedValue { get; init; }
    /// <summary>Null means the value is absent on stock Windows.</summary>
    public object? StockValue { get; init; }
    public RegistryValueKind ValueKind { get; init; } = RegistryValueKind.DWord;
}
