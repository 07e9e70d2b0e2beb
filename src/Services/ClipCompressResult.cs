namespace planet_tweaks.Services;

/// <summary>
/// Outcome of one clip compression: success and the message to show.
/// </summary>
public sealed record ClipCompressResult(bool Success, string Message);
