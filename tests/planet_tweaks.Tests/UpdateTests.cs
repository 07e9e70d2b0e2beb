/*
 * Tests that drive AutoUpdateService against a local UpdateServer, which Serve starts on a free
 * prefix and points the shared AppSettings singleton at. Each test builds a fresh service whose
 * StartInstaller only appends the installer path to a list. Dispose then restores the saved URL,
 * disposes every server that was started and deletes each recorded file. The "AppData" collection
 * keeps these tests from running in parallel with other tests in that collection that touch the
 * same singleton.
 */
using System.Net.Http;
using planet_tweaks.Services;
using planet_tweaks.Stubs;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// The update check and the installer downloads, against the update server stand-in; the
/// installer start is recorded instead of run.
/// </summary>
[Collection("AppData")]
public class UpdateTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this captures the URL as it was before that
    /// test, and Dispose puts it back.
    /// </summary>
    private readonly string savedUrl = AppSettings.Instance.UpdateServerUrl;
    private readonly List<UpdateServer> servers = new();
    private readonly List<string> started = new();

    public void Dispose()
    {
        AppSettings.Instance.UpdateServerUrl = savedUrl;
        servers.ForEach(s => s.Dispose());
        // Recorded paths are the real downloads in the temp folder, so they are removed here.
        foreach (string path in started) File.Delete(path);
    }

    /// <summary>
    /// Stores every report synchronously and in call order, so Last() is the final value reported.
    /// </summary>
    private sealed class Recorder<T> : IProgress<T>
    {
        public List<T> Reports { get; } = new();
        public void Report(T value) => Reports.Add(value);
    }

    /// <summary>
    /// A test may call this more than once; each server is kept so that Dispose can release it.
    /// </summary>
    private UpdateServer Serve(string version)
    {
        var server = new UpdateServer(AccountCloudTests.FreePrefix(), version);
        server.Start();
        servers.Add(server);
        AppSettings.Instance.UpdateServerUrl = server.Prefix;
        return server;
    }

    /// <summary>
    /// The method group turns into a delegate, so starting an installer only records its path.
    /// </summary>
    private AutoUpdateService NewService() => new() { StartInstaller = started.Add };

    [Fact]
    public async Task CheckFindsANewerRelease()
    {
        var server = Serve("99.1.0");

        var result = await NewService().CheckForUpdatesAsync();

        Assert.True(result.HasUpdate);
        Assert.True(result.isUpdateAvailable);
        Assert.Equal("99.1.0", result.Info!.Version);
        Assert.Equal("99.1.0", result.latestTagName);
        Assert.Equal(server.Prefix + "download/nova.exe", result.Info.NovaDownloadUrl);
    }

    [Fact]
    public async Task CheckOnTheSameVersionAndOnADownServer()
    {
        Serve(AutoUpdateService.CurrentVersionString);
        var same = await NewService().CheckForUpdatesAsync();
        Assert.False(same.HasUpdate);
        Assert.False(same.isUpdateAvailable);
        Assert.Equal(AutoUpdateService.CurrentVersionString, same.latestTagName);

        // A fresh free prefix has no server listening, so the check has to take its error path.
        AppSettings.Instance.UpdateServerUrl = AccountCloudTests.FreePrefix();
        var down = await NewService().CheckForUpdatesAsync();
        Assert.False(down.isUpdateAvailable);
        Assert.Equal("error", down.latestTagName);
        Assert.False(string.IsNullOrWhiteSpace(down.releaseNotes));
    }

    [Fact]
    public async Task InstallDownloadsToTempReportsAHundredAndStartsTheFile()
    {
        Serve("99.1.0");
        var service = NewService();
        var info = (await service.CheckForUpdatesAsync()).Info!;
        var progress = new Recorder<int>();

        Assert.True(await service.DownloadAndInstallAsync(info, progress, useNova: true));

        string expected = Path.Combine(Path.GetTempPath(), "nova.exe");
        Assert.Equal(new[] { expected }, started);
        // The server sends 6 * 1024 = 6144 bytes, and the whole file must reach disk before it is
        // started.
        Assert.Equal(6 * 1024, new FileInfo(expected).Length);
        Assert.Equal(100, progress.Reports.Last());
    }

    [Fact]
    public async Task InstallOfAMissingFileIsFalseWithTheError()
    {
        var server = Serve("99.1.0");
        var service = NewService();
        var info = new UpdateInfo { Version = "99.1.0", DownloadUrl = server.Prefix + "download/missing.exe" };

        Assert.False(await service.DownloadAndInstallAsync(info, new Recorder<int>(), useNova: false));
        Assert.Contains("404", service.LastError);
        Assert.Empty(started);
    }

    [Fact]
    public async Task UrlInstallReportsBytesAndThrowsOnAMissingFile()
    {
        var server = Serve("99.1.0");
        var service = NewService();
        var progress = new Recorder<AutoUpdateDownloadProgress>();

        await service.DownloadAndInstallAsync(server.Prefix + "download/latest.exe", progress);

        // Only reports that carry a byte count are considered.
        var last = progress.Reports.Last(p => p.BytesReceived.HasValue);
        Assert.Equal(6 * 1024, last.BytesReceived);
        Assert.Equal(6 * 1024, last.TotalBytes);
        Assert.Equal(100, last.ProgressPercentage);
        Assert.Equal(new[] { Path.Combine(Path.GetTempPath(), "latest.exe") }, started);
        // Unlike the UpdateInfo overload, which returns false, the URL overload lets the HTTP
        // error escape.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.DownloadAndInstallAsync(server.Prefix + "download/missing.exe", progress));
    }
}
