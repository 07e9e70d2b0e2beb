using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Models;

namespace planet_tweaks.Services;

/// <summary>
/// Finds the catalogue's live-check values that differ from stock Windows and rolls them back.
/// </summary>
public sealed class TweakInspectorService
{
    private readonly IRegistryStore _registry;
    private readonly WindowsTweakOperations _operations;

    public TweakInspectorService(IRegistryStore registry, ICommandExecutor commands)
    {
        _registry = registry;
        _operations = new WindowsTweakOperations(registry, commands);
    }

    /// <summary>Set by the window at start-up; the static rollbacks go through it.</summary>
    public static TweakInspectorService Instance { get; set; } = null!;

    private sealed record LiveCheck(string Title, string Category, string Description, string RegistryPath, string ValueName, object? AppliedValue, object? StockValue, RegistryValueKind ValueKind);

    /// <summary>
    /// Reads each distinct live-check location once. A value is reported when it is present and
    /// differs from stock; it is credited to Planet Tweaks only when it equals the applied value of
    /// an entry at that location, and is named after that entry (else the first).
    /// </summary>
    public Task<TweakInspectionReport> ScanAppliedTweaksAsync(TweakManager tweakManager) => Task.Run(() =>
    {
        var checks = tweakManager.Tweaks
            .Where(t => !string.IsNullOrWhiteSpace(t.RegistryValueName))
            .Select(t => new LiveCheck(t.Title, t.Category, t.Description, t.RegistryPath, t.RegistryValueName!, t.AppliedValue, t.StockValue, t.ValueKind))
            .Concat(tweakManager.Definitions
                .Where(d => !string.IsNullOrWhiteSpace(d.RegistryValueName))
                .Select(d => new LiveCheck(d.Name, d.Category, d.Description, d.RegistryPath, d.RegistryValueName!, d.AppliedValue, d.StockValue, d.ValueKind)))
            .GroupBy(c => (c.RegistryPath.ToUpperInvariant(), c.ValueName.ToUpperInvariant()))
            .ToList();

        var detected = new List<DetectedTweak>();
        foreach (var location in checks)
        {
            var check = location.First();
            var (hive, subKey) = TweakManager.SplitRegistryPath(check.RegistryPath);
            var stock = _operations.RegistryState(hive, subKey, check.ValueName, check.StockValue);
            // Error means the read failed; Enabled means the value equals stock; a null value is
            // absent. None of these is an applied tweak.
            if (stock.Status != TweakStatus.Disabled || stock.Value is null)
                continue;

            var applied = location.FirstOrDefault(c => _operations.RegistryState(hive, subKey, c.ValueName, c.AppliedValue).Status == TweakStatus.Enabled);
            var entry = applied ?? check;
            detected.Add(new DetectedTweak
            {
                Title = entry.Title,
                Category = entry.Category,
                Description = entry.Description,
                ProbableSource = applied is not null ? "Planet Tweaks" : "Other tool / manual",
                RegistryPath = check.RegistryPath,
                ValueName = check.ValueName,
                DisplayCurrentValue = FormatValue(stock.Value),
                DisplayStockValue = FormatValue(check.StockValue),
                StockValue = check.StockValue,
                ValueKind = check.ValueKind
            });
        }
        return new TweakInspectionReport(detected, checks.Count);
    });

    private static string FormatValue(object? value) => value switch
    {
        null => "(not set)",
        byte[] bytes => Convert.ToHexString(bytes),
        int or uint or long => $"{value} (0x{Convert.ToInt64(value) & 0xFFFFFFFF:X})",
        _ => Convert.ToString(value) ?? string.Empty
    };

    /// <summary>
    /// Writes the stock value back, or deletes the value when stock Windows has none; true when a
    /// re-read shows stock.
    /// </summary>
    public static async Task<bool> RollbackTweakAsync(DetectedTweak tweak)
    {
        var inspector = Instance;
        try
        {
            var (hive, subKey) = TweakManager.SplitRegistryPath(tweak.RegistryPath);
            if (tweak.StockValue is not null)
            {
                await Task.Run(() => inspector._registry.Write(hive, subKey, tweak.ValueName, tweak.StockValue, tweak.ValueKind));
                return (await inspector._operations.RegistryStateAsync(hive, subKey, tweak.ValueName, tweak.StockValue)).Status == TweakStatus.Enabled;
            }

            await inspector._operations.RunCommandAsync($"reg.exe delete \"{tweak.RegistryPath}\" /v \"{tweak.ValueName}\" /f");
            var after = await inspector._operations.RegistryStateAsync(hive, subKey, tweak.ValueName, null);
            return after.Status != TweakStatus.Error && after.Value is null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>The number of values that a re-read shows back at stock.</summary>
    public static async Task<int> RollbackAllAppliedTweaksAsync(IEnumerable<DetectedTweak> tweaks)
    {
        int count = 0;
        foreach (var tweak in tweaks)
            if (await RollbackTweakAsync(tweak)) count++;
        return count;
    }
}
