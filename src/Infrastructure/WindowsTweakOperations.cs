/*
 * Wraps a registry store and a command runner into helpers that read a tweak's state, write or run
 * something, and then confirm the outcome. Reads become a TweakState of Enabled, Disabled or Error
 * by comparing the stored value with an expected one through loose type-tolerant equality. Write
 * and command helpers always call the caller's verify callback after the change, and only its
 * reported status decides whether the returned OperationResult counts as success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using planet_tweaks.Domain;

namespace planet_tweaks.Infrastructure;

public sealed class WindowsTweakOperations
{
    private readonly IRegistryStore _registry;
    private readonly ICommandExecutor _commands;

    public WindowsTweakOperations(IRegistryStore registry, ICommandExecutor commands)
    {
        _registry = registry;
        _commands = commands;
    }

    /// <summary>
    /// "/d" skips cmd's AutoRun commands and "/c" ends the shell once the command finishes; the
    /// command text is appended as is.
    /// </summary>
    public async Task<CommandResult> RunCommandAsync(string command, CancellationToken cancellationToken = default)
        => await _commands.RunAsync("cmd.exe", $"/d /c {command}", cancellationToken);

    /// <summary>
    /// Runs the synchronous registry read on the thread pool.
    /// </summary>
    public Task<TweakState> RegistryStateAsync(RegistryHive hive, string path, string name, object? expected)
        => Task.Run(() => RegistryState(hive, path, name, expected));

    public TweakState RegistryState(RegistryHive hive, string path, string name, object? expected)
    {
        try
        {
            var actual = _registry.Read(hive, path, name);
            // A missing value (null read) always counts as Disabled, even when null is expected.
            var matches = actual is not null && ValuesEqual(actual, expected);
            return new TweakState(matches ? TweakStatus.Enabled : TweakStatus.Disabled, matches ? "Optimization Applied" : "Stock Configuration", actual);
        }
        catch (Exception ex)
        {
            // Read failures are returned as an Error state carrying the exception message rather
            // than thrown.
            return new TweakState(TweakStatus.Error, ex.Message, null);
        }
    }

    /// <summary>
    /// Tries byte-array, then numeric, then string comparison, so registry values read back as a
    /// different type than the one expected can still match.
    /// </summary>
    private static bool ValuesEqual(object? actual, object? expected)
    {
        if (actual is null && expected is null)
            return true;

        if (actual is null || expected is null)
            return false;

        if (actual is byte[] actualBytes && expected is byte[] expectedBytes)
            return actualBytes.AsSpan().SequenceEqual(expectedBytes);

        if (TryToLong(actual, out var actualNum) && TryToLong(expected, out var expectedNum))
        {
            if (actualNum == expectedNum)
                return true;

            // Falls back to the low 32 bits, so a DWORD read as int -1 matches an expected
            // 0xFFFFFFFF (4294967295): both cast to uint 4294967295.
            if (unchecked((uint)actualNum) == unchecked((uint)expectedNum))
                return true;
        }

        // Last resort: for example expected "Enabled " and stored "enabled" match after trimming
        // and ignoring case.
        var actualStr = Convert.ToString(actual)?.Trim();
        var expectedStr = Convert.ToString(expected)?.Trim();
        return string.Equals(actualStr, expectedStr, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each case assigns result inside a tuple and returns its true element, which widens all
    /// integer types and bool into one long.
    /// </summary>
    private static bool TryToLong(object? value, out long result)
    {
        result = 0;
        switch (value)
        {
            case int i:
                return (result = i, true).Item2;
            case uint ui:
                return (result = ui, true).Item2;
            case long l:
                return (result = l, true).Item2;
            case ulong ul:
                // Values above long.MaxValue wrap to negative numbers here.
                return (result = unchecked((long)ul), true).Item2;
            case short s:
                return (result = s, true).Item2;
            case ushort us:
                return (result = us, true).Item2;
            case byte b:
                return (result = b, true).Item2;
            case sbyte sb:
                return (result = sb, true).Item2;
            case bool bo:
                return (result = bo ? 1 : 0, true).Item2;
            case string s:
                // Decimal is tried first, so "27" gives 27; "0x1B" fails that and is then parsed
                // as hex, also giving 27.
                if (long.TryParse(s, out var parsedLong))
                    return (result = parsedLong, true).Item2;
                if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                    long.TryParse(s[2..], System.Globalization.NumberStyles.HexNumber, null, out var hexVal))
                    return (result = hexVal, true).Item2;
                break;
        }
        return false;
    }

    public async Task<OperationResult> SetRegistryAsync(RegistryHive hive, string path, string name, object value, RegistryValueKind kind, Func<Task<TweakState>> verify, string successMessage, params (string Name, object Value, RegistryValueKind Kind)[] extra)
    {
        try
        {
            // The main value is written first and the extras follow in order; if one write throws,
            // later ones are not written and earlier ones stay.
            await Task.Run(() =>
            {
                _registry.Write(hive, path, name, value, kind);
                foreach (var item in extra)
                    _registry.Write(hive, path, item.Name, item.Value, item.Kind);
            });

            var state = await verify();
            // Success depends on verify returning Enabled, not just on the writes completing.
            return state.Status == TweakStatus.Enabled ? new OperationResult(true, successMessage, null) : OperationResult.Failed($"The registry value was written but verification reported: {state.Detail}");
        }
        catch (Exception ex)
        {
            // Exceptions from the writes and from verify both end up here as a failed result.
            return OperationResult.Failed(ex.Message);
        }
    }

    public async Task<TweakState> CommandStateAsync(string fileName, string arguments, Func<string, bool> isApplied, string enabledDetail = "Optimization Applied")
    {
        // No cancellation token is passed, so this probe cannot be cancelled.
        var result = await _commands.RunAsync(fileName, arguments, default);
        if (!result.Success)
            return new TweakState(TweakStatus.Error, string.IsNullOrWhiteSpace(result.StandardError) ? $"Exit code {result.ExitCode}" : result.StandardError.Trim(), null);

        var applied = isApplied(result.StandardOutput);
        // The raw output is kept as the state's value so callers can inspect what the predicate
        // saw.
        return new TweakState(applied ? TweakStatus.Enabled : TweakStatus.Disabled, applied ? enabledDetail : "Stock Configuration", result.StandardOutput);
    }

    /// <summary>
    /// expectedStatus lets the same helper confirm a revert by expecting Disabled; exceptions from
    /// the command or from verify are not caught here.
    /// </summary>
    public async Task<OperationResult> RunAndVerifyAsync(string fileName, string arguments, Func<Task<TweakState>> verify, string successMessage, TweakStatus expectedStatus = TweakStatus.Enabled)
    {
        var result = await _commands.RunAsync(fileName, arguments, default);
        if (!result.Success)
            return OperationResult.Failed(string.IsNullOrWhiteSpace(result.StandardError) ? $"Exit code {result.ExitCode}" : result.StandardError.Trim());

        var state = await verify();
        return state.Status == expectedStatus ? new OperationResult(true, successMessage, null) : OperationResult.Failed($"Command completed but verification reported: {state.Detail}");
    }
}
