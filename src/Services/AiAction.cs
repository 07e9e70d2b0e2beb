namespace planet_tweaks.Services;

/// <summary>
/// An action parsed from an AI reply: its type, message and optional setting key and value.
/// </summary>
public sealed class AiAction
{
    public string Type { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Key { get; set; }
    public string? Value { get; set; }
}
