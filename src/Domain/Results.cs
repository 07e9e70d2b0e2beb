namespace planet_tweaks.Domain;

/// <summary>
/// What an external command returned: its exit code and both output streams.
/// </summary>
public sealed record CommandResult(int ExitCode, string StandardOutput, string StandardError)
{
    public bool Success => ExitCode == 0;
}

/// <summary>
/// The observed state of one tweak, with the detail shown to the user and the value read.
/// </summary>
public sealed record TweakState(TweakStatus Status, string Detail, object? Value = null);

/// <summary>
/// The outcome of an operation; on failure Error carries the message shown to the user.
/// </summary>
public sealed record OperationResult(bool Success, string Message, string? Error)
{
    public static OperationResult Failed(string message) => new(false, message, message);
}
