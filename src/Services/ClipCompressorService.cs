namespace planet_tweaks.Services;

/// <summary>
/// Compresses gaming clips with ffmpeg to a 720p or 1080p MP4.
/// </summary>
public static class ClipCompressorService
{
    public static string? CustomFfmpegPath { get; set; }

    public static string? FindFfmpegPath() => throw new NotImplementedException();

    public static string PickFolder() => throw new NotImplementedException();

    public static Task<ClipCompressResult> CompressVideoAsync(string inputPath, string outputFolder, string resolution, Action<string> status, CancellationToken cancellationToken) => throw new NotImplementedException();
}
