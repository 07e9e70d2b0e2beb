using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace planet_tweaks.Services;

/// <summary>
/// Compresses gaming clips with ffmpeg to a 720p or 1080p MP4.
/// </summary>
public static class ClipCompressorService
{
    public static string? CustomFfmpegPath { get; set; }

    /// <summary>
    /// The located path wins if its file still exists, then an ffmpeg.exe shipped beside the app,
    /// then the first one on PATH; null when none is found.
    /// </summary>
    public static string? FindFfmpegPath()
    {
        if (!string.IsNullOrWhiteSpace(CustomFfmpegPath) && File.Exists(CustomFfmpegPath))
            return CustomFfmpegPath;

        string beside = Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe");
        if (File.Exists(beside)) return beside;

        foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            try
            {
                string candidate = Path.Combine(dir.Trim().Trim('"'), "ffmpeg.exe");
                if (File.Exists(candidate)) return candidate;
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Returns "" when the dialog is cancelled.
    /// </summary>
    public static string PickFolder()
    {
        var dlg = new OpenFolderDialog { Title = "Select Destination Folder for Compressed Clips" };
        return dlg.ShowDialog() == true ? dlg.FolderName : string.Empty;
    }

    /// <summary>
    /// "1080p" (any case) encodes 1080 lines at CRF 26 with 128k audio; anything else is the 720p
    /// Discord preset at CRF 28 with 96k audio. The output is "&lt;name&gt;_&lt;res&gt;.mp4" in
    /// the output folder, which is created if needed. ffmpeg's "time=" progress goes to status;
    /// cancelling kills ffmpeg and deletes the partial file.
    /// </summary>
    public static async Task<ClipCompressResult> CompressVideoAsync(string inputPath, string outputFolder, string resolution, Action<string> status, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(inputPath) || !File.Exists(inputPath))
            return new ClipCompressResult(false, "Video file not found. Select a clip first.");

        string? ffmpeg = FindFfmpegPath();
        if (ffmpeg == null)
            return new ClipCompressResult(false, "FFmpeg not found. Click 'Locate FFmpeg' to pick ffmpeg.exe.");

        bool is1080 = resolution.Equals("1080p", StringComparison.OrdinalIgnoreCase);
        string tag = is1080 ? "1080p" : "720p";
        Directory.CreateDirectory(outputFolder);
        string outputPath = Path.Combine(outputFolder, $"{Path.GetFileNameWithoutExtension(inputPath)}_{tag}.mp4");

        var psi = new ProcessStartInfo(ffmpeg)
        {
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        };
        foreach (string arg in new[]
        {
            "-y", "-i", inputPath, "-vf", is1080 ? "scale=-2:1080" : "scale=-2:720",
            "-c:v", "libx264", "-preset", "faster", "-crf", is1080 ? "26" : "28",
            "-c:a", "aac", "-b:a", is1080 ? "128k" : "96k", outputPath
        })
            psi.ArgumentList.Add(arg);

        using var process = new Process { StartInfo = psi };
        string lastLine = string.Empty;
        process.ErrorDataReceived += (_, e) =>
        {
            if (string.IsNullOrWhiteSpace(e.Data)) return;
            lastLine = e.Data.Trim();
            // ffmpeg reports progress on stderr as "... time=00:00:12.34 ...".
            int at = lastLine.IndexOf("time=", StringComparison.Ordinal);
            if (at >= 0)
                status($"⏳ Encoding {tag}... {lastLine[(at + 5)..].Split(' ')[0]}");
        };
        process.OutputDataReceived += (_, _) => { };

        try
        {
            process.Start();
        }
        catch (Exception ex)
        {
            return new ClipCompressResult(false, $"Could not start FFmpeg: {ex.Message}");
        }
        process.BeginErrorReadLine();
        process.BeginOutputReadLine();
        status($"⏳ Encoding {tag} with FFmpeg...");

        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            try
            {
                process.Kill(true);
                process.WaitForExit();
            }
            catch { }
            try
            {
                if (File.Exists(outputPath)) File.Delete(outputPath);
            }
            catch { }
            return new ClipCompressResult(false, "Compression cancelled.");
        }

        if (process.ExitCode != 0)
            return new ClipCompressResult(false, $"FFmpeg failed (exit {process.ExitCode}): {lastLine}");

        double sizeMb = File.Exists(outputPath) ? new FileInfo(outputPath).Length / 1048576.0 : 0;
        return new ClipCompressResult(true, $"✓ Saved {Path.GetFileName(outputPath)} ({sizeMb:F1} MB)");
    }
}
