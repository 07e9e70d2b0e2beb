namespace planet_tweaks.Services;

/// <summary>
/// The outcome of a maintenance tool: whether it worked and the line shown to the user.
/// </summary>
public sealed record ToolRunResult(bool Success, string Summary);
