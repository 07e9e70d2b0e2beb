namespace planet_tweaks.Services;

/// <summary>
/// One progress report of an installer download: message, bytes so far, total bytes and percentage.
/// </summary>
public sealed class AutoUpdateDownloadProgress
{
    public string Message { get; init; } = string.Empty;
    public long? BytesReceived { get; init; }
    public long? TotalBytes { get; init; }
    public int? ProgressPercentage { get; init; }
}
