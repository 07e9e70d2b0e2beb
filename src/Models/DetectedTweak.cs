using Microsoft.Win32;

namespace planet_tweaks.Models;

/// <summary>
/// One registry value the inspector found changed from stock, with both values for display.
/// </summary>
public sealed class DetectedTweak
{
    public string Title { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string ProbableSource { get; init; } = string.Empty;
    public string RegistryPath { get; init; } = string.Empty;
    public string ValueName { get; init; } = string.Empty;
    public string DisplayCurrentValue { get; init; } = string.Empty;
    public string DisplayStockValue { get; init; } = string.Empty;
    /// <summary>Null means the value is absent on stock Windows.</summary>
    public object? StockValue { get; init; }
    public RegistryValueKind ValueKind { get; init; } = RegistryValueKind.DWord;
}
