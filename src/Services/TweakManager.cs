using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.TweakProviders;

namespace planet_tweaks.Services;

/// <summary>
/// The tweak catalogue and the engine that applies, reverts and inspects its entries.
/// </summary>
public sealed class TweakManager
{
    private readonly WindowsTweakOperations _operations;

    public TweakManager(IRegistryStore registry, ICommandExecutor commands, HardwareProfile hardware)
    {
        _operations = new WindowsTweakOperations(registry, commands);
        Tweaks = BuiltInTweakCatalog.CreateTweaks(hardware);
        Definitions = BuiltInTweakCatalog.CreateDefinitions(hardware);
    }

    public IReadOnlyList<Tweak> Tweaks { get; }
    public IReadOnlyList<TweakDefinition> Definitions { get; }

    /// <summary>
    /// Splits "HKLM\..." or "HKCU\..." into the hive and the key below it.
    /// </summary>
    public static (RegistryHive Hive, string SubKey) SplitRegistryPath(string registryPath)
    {
        var separator = registryPath.IndexOf('\\');
        var root = separator < 0 ? registryPath : registryPath[..separator];
        var hive = root.ToUpperInvariant() switch
        {
            "HKLM" or "HKEY_LOCAL_MACHINE" => RegistryHive.LocalMachine,
            "HKCU" or "HKEY_CURRENT_USER" => RegistryHive.CurrentUser,
            _ => throw new ArgumentException($"Unsupported registry root in '{registryPath}'.", nameof(registryPath))
        };
        return (hive, separator < 0 ? string.Empty : registryPath[(separator + 1)..]);
    }

    /// <summary>
    /// Reads the live check of a tweak (its check command, else its registry value); a tweak
    /// without one cannot be observed and stays ready.
    /// </summary>
    public Task<TweakState> CheckStatus(Tweak tweak)
    {
        if (!string.IsNullOrWhiteSpace(tweak.CheckCmd) && tweak.IsApplied is not null)
            return _operations.CommandStateAsync("cmd.exe", "/d /c " + tweak.CheckCmd, tweak.IsApplied);
        if (string.IsNullOrWhiteSpace(tweak.RegistryValueName))
            return Task.FromResult(new TweakState(TweakStatus.Unknown, "Optimization Ready"));
        return ReadStateAsync(tweak.RegistryPath, tweak.RegistryValueName, tweak.AppliedValue);
    }

    public Task<TweakState> DetectAsync(TweakDefinition definition)
    {
        if (string.IsNullOrWhiteSpace(definition.RegistryValueName))
            return Task.FromResult(new TweakState(TweakStatus.Unknown, "Optimization Ready"));
        return ReadStateAsync(definition.RegistryPath, definition.RegistryValueName, definition.AppliedValue);
    }

    private Task<TweakState> ReadStateAsync(string registryPath, string name, object? expected)
    {
        try
        {
            var (hive, subKey) = SplitRegistryPath(registryPath);
            return _operations.RegistryStateAsync(hive, subKey, name, expected);
        }
        catch (Exception ex)
        {
            return Task.FromResult(new TweakState(TweakStatus.Error, ex.Message));
        }
    }

    /// <summary>
    /// The number of live checks, over tweaks and definitions, that read as applied right now.
    /// </summary>
    public int CountLiveAppliedTweaks() => LiveApplied().Count();

    /// <summary>
    /// The same set as CountLiveAppliedTweaks: Ids, and Titles (tweaks) or Names (definitions).
    /// </summary>
    public (List<string> Ids, List<string> Titles) GetLiveAppliedTweakDetails()
    {
        var applied = LiveApplied().ToList();
        return (applied.Select(a => a.Id).ToList(), applied.Select(a => a.Title).ToList());
    }

    private IEnumerable<(string Id, string Title)> LiveApplied()
    {
        foreach (var tweak in Tweaks.Where(t => !string.IsNullOrWhiteSpace(t.RegistryValueName)))
            if (IsLiveApplied(tweak.RegistryPath, tweak.RegistryValueName!, tweak.AppliedValue))
                yield return (tweak.Id, tweak.Title);
        foreach (var definition in Definitions.Where(d => !string.IsNullOrWhiteSpace(d.RegistryValueName)))
            if (IsLiveApplied(definition.RegistryPath, definition.RegistryValueName!, definition.AppliedValue))
                yield return (definition.Id, definition.Name);
    }

    private bool IsLiveApplied(string registryPath, string name, object? expected)
    {
        var (hive, subKey) = SplitRegistryPath(registryPath);
        return _operations.RegistryState(hive, subKey, name, expected).Status == TweakStatus.Enabled;
    }

    public Task<OperationResult> Apply(Tweak tweak, CancellationToken cancellationToken = default)
        => RunTweakCommandAsync(tweak, tweak.ApplyCmd, TweakStatus.Enabled, $"✓ {tweak.Title} applied.", cancellationToken);

    /// <summary>
    /// Runs the undo command; with a live check, success means the value reads as stock again.
    /// </summary>
    public Task<OperationResult> Revert(Tweak tweak, CancellationToken cancellationToken = default)
        => RunTweakCommandAsync(tweak, tweak.UndoCmd, TweakStatus.Disabled, $"↩ {tweak.Title} reverted to Windows default.", cancellationToken);

    private async Task<OperationResult> RunTweakCommandAsync(Tweak tweak, string command, TweakStatus expected, string successMessage, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(command))
            return OperationResult.Failed($"{tweak.Title} has no {(expected == TweakStatus.Enabled ? "apply" : "undo")} command.");

        try
        {
            if (!string.IsNullOrWhiteSpace(tweak.RegistryValueName) || !string.IsNullOrWhiteSpace(tweak.CheckCmd))
                return await _operations.RunAndVerifyAsync("cmd.exe", "/d /c " + command, () => CheckStatus(tweak), successMessage, expected);

            // Without a live check only the exit code can tell whether the command worked.
            var result = await _operations.RunCommandAsync(command, cancellationToken);
            return result.Success
                ? new OperationResult(true, successMessage, null)
                : OperationResult.Failed(string.IsNullOrWhiteSpace(result.StandardError) ? $"Exit code {result.ExitCode}" : result.StandardError.Trim());
        }
        catch (Exception ex)
        {
            return OperationResult.Failed(ex.Message);
        }
    }

    public Task<OperationResult> Apply(TweakDefinition definition, CancellationToken cancellationToken = default) => ApplyAsync(definition);

    /// <summary>
    /// Writes the definition's value with its kind, then re-reads it through DetectAsync.
    /// </summary>
    public async Task<OperationResult> ApplyAsync(TweakDefinition definition)
    {
        if (string.IsNullOrWhiteSpace(definition.RegistryValueName) || definition.AppliedValue is null)
            return OperationResult.Failed($"{definition.Name} has no registry value to set.");

        try
        {
            var (hive, subKey) = SplitRegistryPath(definition.RegistryPath);
            return await _operations.SetRegistryAsync(hive, subKey, definition.RegistryValueName, definition.AppliedValue, definition.ValueKind, () => DetectAsync(definition), $"✓ {definition.Name} applied.");
        }
        catch (Exception ex)
        {
            return OperationResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Puts back the value in <paramref name="state"/>; a null value means stock Windows has none,
    /// so the value is deleted unless it is already absent.
    /// </summary>
    public async Task<OperationResult> RestoreAsync(TweakDefinition definition, TweakState state)
    {
        if (string.IsNullOrWhiteSpace(definition.RegistryValueName))
            return OperationResult.Failed($"{definition.Name} has no registry value to restore.");

        try
        {
            var (hive, subKey) = SplitRegistryPath(definition.RegistryPath);
            var name = definition.RegistryValueName;
            var message = $"↩ {definition.Name} restored to Windows default.";
            if (state.Value is not null)
                return await _operations.SetRegistryAsync(hive, subKey, name, state.Value, definition.ValueKind, () => _operations.RegistryStateAsync(hive, subKey, name, state.Value), message);

            var current = await _operations.RegistryStateAsync(hive, subKey, name, null);
            if (current.Status != TweakStatus.Error && current.Value is null)
                return new OperationResult(true, message, null);

            return await _operations.RunAndVerifyAsync("cmd.exe", $"/d /c reg.exe delete \"{definition.RegistryPath}\" /v {name} /f", () => DetectAsync(definition), message, TweakStatus.Disabled);
        }
        catch (Exception ex)
        {
            return OperationResult.Failed(ex.Message);
        }
    }
}
