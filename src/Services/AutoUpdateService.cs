/*
 * Checks a release server for a build newer than the running assembly and installs it.
 * CheckForUpdatesAsync reads latest.json under AppSettings.Instance.UpdateServerUrl, compares its
 * version with CurrentVersionString and returns an UpdateCheckResult, even when the check fails.
 * Both DownloadAndInstallAsync overloads stream an installer into the temp folder through
 * DownloadToTempAsync, then pass its path to StartInstaller, which callers can replace. LastError
 * is the only state shared between calls: the check and the UpdateInfo download clear it on
 * success and set it on failure.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace planet_tweaks.Services;

/// <summary>
/// Checks the update server for a newer release, then downloads and starts its installer.
/// </summary>
public sealed class AutoUpdateService
{
    /// <summary>
    /// This client belongs to the service instance and applies a 15-second timeout to its requests.
    /// </summary>
    private readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>The running build as "major.minor.build", taken from the assembly version.</summary>
    public static string CurrentVersionString
    {
        get
        {
            // An assembly with no version counts as 1.0.0.
            var v = typeof(AutoUpdateService).Assembly.GetName().Version ?? new Version(1, 0, 0);
            // Build is -1 when the version has only two parts, and Math.Max turns that into 0, so
            // 2.3 gives "2.3.0". The revision is dropped.
            return $"{v.Major}.{v.Minor}.{Math.Max(v.Build, 0)}";
        }
    }

    public string? LastError { get; private set; }

    /// <summary>Starts a downloaded installer; the shell opens it, so Windows can ask for elevation.</summary>
    public Action<string> StartInstaller { get; init; } = path => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

    /// <summary>
    /// Reads {UpdateServerUrl}/releases/latest.json. A failed check is reported in the result
    /// (latestTagName "error", releaseNotes the reason), never thrown.
    /// </summary>
    public async Task<UpdateCheckResult> CheckForUpdatesAsync()
    {
        string current = CurrentVersionString;
        try
        {
            string url = $"{AppSettings.Instance.UpdateServerUrl.TrimEnd('/')}/releases/latest.json";
            using var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var root = doc.RootElement;
            // A field that is missing or not a string reads as "".
            string Read(string name) => root.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() ?? string.Empty : string.Empty;

            // A leading "v" is removed so that "v1.4.2" parses. A blank date or blank notes become
            // null.
            var info = new UpdateInfo
            {
                Version = Read("version").TrimStart('v', 'V'),
                Title = Read("title"),
                ReleaseDate = NullIfBlank(Read("releaseDate")),
                ReleaseNotes = NullIfBlank(Read("releaseNotes")),
                DownloadUrl = Read("downloadUrl"),
                NovaDownloadUrl = Read("novaDownloadUrl")
            };
            // Throwing sends an unreadable version to the catch below, so it is reported like any
            // other failed check.
            if (!Version.TryParse(info.Version, out var latest))
            {
                throw new InvalidDataException($"The server named no valid version ('{info.Version}').");
            }

            // Versions are compared part by part, so 1.10.0 is newer than 1.9.0. A server version
            // of "1.4" has build -1, so it is lower than a current "1.4.0" and is not offered.
            bool newer = latest > Version.Parse(current);
            LastError = null;
            return new UpdateCheckResult
            {
                HasUpdate = newer,
                Info = info,
                Message = newer ? $"Planet Tweaks v{info.Version} is available." : $"Planet Tweaks is currently up to date (v{current}).",
                isUpdateAvailable = newer,
                latestTagName = info.Version,
                publishedDate = info.ReleaseDate,
                releaseNotes = info.ReleaseNotes
            };
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            // The tag "error" lets callers that read only the lower-case fields tell a failed
            // check from a real release.
            return new UpdateCheckResult
            {
                HasUpdate = false,
                Message = $"Update check failed: {ex.Message}",
                isUpdateAvailable = false,
                latestTagName = "error",
                releaseNotes = ex.Message
            };
        }
    }

    /// <summary>
    /// Downloads the installer at url to %TEMP%, reporting bytes as they arrive, then starts it.
    /// Any failure is thrown to the caller.
    /// </summary>
    public async Task DownloadAndInstallAsync(string url, IProgress<AutoUpdateDownloadProgress> progress)
    {
        progress.Report(new AutoUpdateDownloadProgress { Message = "Connecting to the update server..." });
        string path = await DownloadToTempAsync(url, (received, total) =>
        {
            // A percentage is given only when the server sent a length. For example, 5,000,000 of
            // 20,000,000 bytes gives 25; without a length the percentage is null.
            int? percent = total > 0 ? (int)(received * 100 / total.Value) : null;
            progress.Report(new AutoUpdateDownloadProgress { Message = "Downloading update...", BytesReceived = received, TotalBytes = total, ProgressPercentage = percent });
        });
        progress.Report(new AutoUpdateDownloadProgress { Message = "Launching installer..." });
        StartInstaller(path);
    }

    /// <summary>
    /// Downloads the classic or Nova installer of info to %TEMP%, reporting 0-100, then starts it.
    /// Returns false with LastError set when the download or the start fails.
    /// </summary>
    public async Task<bool> DownloadAndInstallAsync(UpdateInfo info, IProgress<int> progress, bool useNova)
    {
        // useNova chooses which of the release's two installers is downloaded.
        string url = useNova ? info.NovaDownloadUrl : info.DownloadUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            LastError = useNova ? "This release has no Nova download." : "This release has no download.";
            return false;
        }
        try
        {
            progress.Report(0);
            int lastPercent = 0;
            string path = await DownloadToTempAsync(url, (received, total) =>
            {
                // Without a length, only the opening 0 and the closing 100 are reported.
                if (total is not > 0) return;
                int percent = (int)(received * 100 / total.Value);
                // Only changes are reported, so the caller gets at most one report per percent
                // instead of one per 80 KB chunk.
                if (percent == lastPercent) return;
                lastPercent = percent;
                progress.Report(percent);
            });
            // 100 is always reported before the installer starts, even when the length was
            // unknown.
            if (lastPercent != 100) progress.Report(100);
            // A failure to start the installer is caught as well, and it returns false with
            // LastError set.
            StartInstaller(path);
            LastError = null;
            return true;
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            return false;
        }
    }

    private async Task<string> DownloadToTempAsync(string url, Action<long, long?> onBytes)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed in
        // chunks rather than held in memory.
        using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        // The file name comes from the URL path, without its query. A path ending in "/" has no
        // name, so the default name is used.
        string fileName = Path.GetFileName(new Uri(url).LocalPath);
        if (string.IsNullOrWhiteSpace(fileName)) fileName = "PlanetTweaksSetup.exe";
        // File.Create replaces an earlier download with the same name.
        string path = Path.Combine(Path.GetTempPath(), fileName);
        long? total = response.Content.Headers.ContentLength;

        await using (var source = await response.Content.ReadAsStreamAsync())
        await using (var target = File.Create(path))
        {
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                onBytes(received, total);
            }
        }
        // Both streams are disposed before the path is returned, so the file is closed when the
        // installer opens it.
        return path;
    }

    private static string? NullIfBlank(string text) => string.IsNullOrWhiteSpace(text) ? null : text;
}
