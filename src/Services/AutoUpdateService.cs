namespace planet_tweaks.Services;

/// <summary>
/// Checks the update server for a newer release, then downloads and starts its installer.
/// </summary>
public sealed class AutoUpdateService
{
    public static string CurrentVersionString => throw new NotImplementedException();

    public string? LastError { get; private set; }

    public Task<UpdateCheckResult> CheckForUpdatesAsync() => throw new NotImplementedException();

    public Task DownloadAndInstallAsync(string url, IProgress<AutoUpdateDownloadProgress> progress) => throw new NotImplementedException();

    public Task<bool> DownloadAndInstallAsync(UpdateInfo info, IProgress<int> progress, bool useNova) => throw new NotImplementedException();
}
