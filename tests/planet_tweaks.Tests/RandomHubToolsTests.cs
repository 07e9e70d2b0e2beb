using System.Diagnostics;
using System.Text.Json;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

public sealed class PreLaunchServiceTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "planet_tweaks_prelaunch_" + Guid.NewGuid().ToString("N"));
    private string ConfigPath => Path.Combine(folder, "prelaunch.json");

    public PreLaunchServiceTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    [Theory]
    [InlineData("Discord - Shortcut.lnk", "discord")]
    [InlineData("  Spotify.EXE ", "spotify")]
    [InlineData("GeForce NOW: Fortnite.url", "geforcenowfortnite")]
    [InlineData("", "")]
    public void NormalizeAppIdentityDropsShortcutDecorations(string name, string expected)
    {
        Assert.Equal(expected, PreLaunchService.NormalizeAppIdentity(name));
    }

    [Fact]
    public void HiddenItemsLeaveTheRoutineOnceAndSurviveReload()
    {
        var svc = new PreLaunchService(ConfigPath);
        svc.Config.AppsToClose.AddRange(["Discord", "Spotify"]);
        svc.Config.ItemsToOpen.Add(new PreLaunchOpenItem { Name = "Spotify", TargetPath = "/apps/Spotify.exe" });
        var shortcut = new PreLaunchOpenItem { Name = "Spotify - Shortcut", TargetPath = "/desk/Spotify.lnk" };

        svc.HideCloseApp("discord", "Discord");
        svc.HideCloseApp("DISCORD", "Discord");
        svc.HideOpenItem(shortcut);
        svc.HideOpenItem(shortcut);

        var reloaded = new PreLaunchService(ConfigPath);
        Assert.Equal(["Spotify"], reloaded.Config.AppsToClose);
        Assert.Empty(reloaded.Config.ItemsToOpen);
        Assert.Single(reloaded.Config.HiddenCloseApps);
        Assert.Single(reloaded.Config.HiddenOpenItems);
        Assert.Equal(2, reloaded.HiddenVaultCount);

        reloaded.RestoreHiddenOpenItem(new PreLaunchOpenItem { Name = "spotify.lnk", TargetPath = "/elsewhere/s.lnk" });
        Assert.Equal(1, new PreLaunchService(ConfigPath).HiddenVaultCount);
    }

    [Fact]
    public void UnreadableFileGivesDefaults()
    {
        File.WriteAllText(ConfigPath, "{ not json");
        var cfg = new PreLaunchService(ConfigPath).Config;

        Assert.True(cfg.LockTimer05ms);
        Assert.Empty(cfg.AppsToClose);
        Assert.Empty(cfg.ItemsToOpen);
    }

    [Fact]
    public async Task EmptyRoutineDoesNothing()
    {
        var result = await new PreLaunchService(ConfigPath).ExecuteRoutineAsync();

        Assert.Equal((0, 0, false), (result.ClosedCount, result.OpenedCount, result.TimerLocked));
    }

    [Fact]
    public async Task RoutineKillsListedAppAndSkipsMissingTarget()
    {
        string name = "ptl" + Guid.NewGuid().ToString("N")[..10];
        string exe = Path.Combine(folder, name);
        File.Copy("/bin/sleep", exe);
        using var sleeper = Process.Start(exe, "60");
        for (int i = 0; i < 50 && Process.GetProcessesByName(name).Length == 0; i++) Thread.Sleep(20);

        var svc = new PreLaunchService(ConfigPath);
        svc.Config.LockTimer05ms = false;
        svc.Config.AppsToClose.Add(name + ".exe");
        svc.Config.ItemsToOpen.Add(new PreLaunchOpenItem { Name = "Gone", TargetPath = Path.Combine(folder, "gone.lnk") });

        var result = await svc.ExecuteRoutineAsync();

        Assert.Equal(1, result.ClosedCount);
        Assert.Equal(0, result.OpenedCount);
        Assert.True(sleeper.WaitForExit(5000));
    }
}

[Collection("AppData")]
public sealed class SetupCodeServiceTests
{
    [Fact]
    public void CodeDecodesToJsonOfTickedPartsOnly()
    {
        var settings = new AppSettings { SelectedThemeId = "nord", CustomAccentColor = "#FF8800" };
        var macros = new MacroManager();

        string json = SetupCodeService.ExportJson(macros, settings, crosshair: true, remaps: false, macros: false, theme: true);
        string code = SetupCodeService.ExportCode(macros, settings, crosshair: true, remaps: false, macros: false, theme: true);

        Assert.StartsWith("PLNT1-", code);
        Assert.Equal(json, SetupCodeService.DecodeToJson(code, out _));
        var root = JsonDocument.Parse(json).RootElement;
        Assert.True(root.TryGetProperty("Crosshair", out _));
        Assert.Equal("nord", root.GetProperty("Theme").GetProperty("ThemeId").GetString());
        Assert.Equal("#FF8800", root.GetProperty("Theme").GetProperty("CustomAccentColor").GetString());
        Assert.False(root.TryGetProperty("Remaps", out _));
        Assert.False(root.TryGetProperty("SnapTap", out _));
        Assert.False(root.TryGetProperty("Macros", out _));

        var withRemaps = JsonDocument.Parse(SetupCodeService.ExportJson(macros, settings, false, true, false, false)).RootElement;
        Assert.True(withRemaps.TryGetProperty("Remaps", out _));
        Assert.True(withRemaps.TryGetProperty("SnapTap", out _));
        Assert.False(withRemaps.TryGetProperty("Crosshair", out _));
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("HELLO-abc")]
    [InlineData("PLNT1-@@not*base64@@")]
    public void DecodingRejectsBadInput(string text)
    {
        Assert.Null(SetupCodeService.DecodeToJson(text, out string error));
        Assert.NotEmpty(error);
    }
}

public sealed class ClipCompressorServiceTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "planet_tweaks_clip_" + Guid.NewGuid().ToString("N"));
    private readonly string input;

    public ClipCompressorServiceTests()
    {
        Directory.CreateDirectory(folder);
        input = Path.Combine(folder, "clip.mp4");
        File.WriteAllBytes(input, new byte[64]);
    }

    public void Dispose()
    {
        ClipCompressorService.CustomFfmpegPath = null;
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A shell script stands in for ffmpeg; $out is the last argument, the output file.
    /// </summary>
    private void UseFakeFfmpeg(string body)
    {
        string script = Path.Combine(folder, "ffmpeg");
        File.WriteAllText(script, "#!/bin/sh\nfor a; do out=$a; done\n" + body + "\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        ClipCompressorService.CustomFfmpegPath = script;
    }

    [Theory]
    [InlineData("720p", "scale=-2:720", "28", "96k")]
    [InlineData("1080p", "scale=-2:1080", "26", "128k")]
    public async Task CompressPassesPresetArgumentsAndCreatesFolder(string resolution, string scale, string crf, string audio)
    {
        string argsFile = Path.Combine(folder, "args.txt");
        UseFakeFfmpeg($"printf '%s\\n' \"$@\" > '{argsFile}'\necho 'frame=10 time=00:00:01.50 bitrate=1k' >&2\nhead -c 2048 /dev/zero > \"$out\"");
        string outFolder = Path.Combine(folder, "out", "clips");
        var statuses = new List<string>();

        var result = await ClipCompressorService.CompressVideoAsync(input, outFolder, resolution, statuses.Add, CancellationToken.None);

        string output = Path.Combine(outFolder, $"clip_{resolution}.mp4");
        Assert.True(result.Success, result.Message);
        Assert.Contains($"clip_{resolution}.mp4", result.Message);
        Assert.True(File.Exists(output));
        Assert.Equal(
            ["-y", "-i", input, "-vf", scale, "-c:v", "libx264", "-preset", "faster", "-crf", crf, "-c:a", "aac", "-b:a", audio, output],
            File.ReadAllLines(argsFile));
        Assert.Contains(statuses, s => s.Contains("00:00:01.50"));
    }

    [Fact]
    public async Task FailuresReportAndLeaveNoPartialFile()
    {
        string outFolder = Path.Combine(folder, "out");

        UseFakeFfmpeg("echo 'clip.mp4: Invalid data found when processing input' >&2\nexit 1");
        var failed = await ClipCompressorService.CompressVideoAsync(input, outFolder, "720p", _ => { }, CancellationToken.None);
        Assert.False(failed.Success);
        Assert.Contains("Invalid data found", failed.Message);

        var missing = await ClipCompressorService.CompressVideoAsync(Path.Combine(folder, "none.mp4"), outFolder, "720p", _ => { }, CancellationToken.None);
        Assert.False(missing.Success);

        UseFakeFfmpeg("echo partial > \"$out\"\necho 'time=00:00:00.50' >&2\nexec sleep 30");
        using var cts = new CancellationTokenSource();
        var cancelled = await ClipCompressorService.CompressVideoAsync(input, outFolder, "720p", s => { if (s.Contains("00:00:00.50")) cts.Cancel(); }, cts.Token);
        Assert.False(cancelled.Success);
        Assert.False(File.Exists(Path.Combine(outFolder, "clip_720p.mp4")));
    }

    [Fact]
    public void FindFfmpegPathSkipsMissingCustomFile()
    {
        ClipCompressorService.CustomFfmpegPath = Path.Combine(folder, "missing", "ffmpeg.exe");

        Assert.Null(ClipCompressorService.FindFfmpegPath());
    }
}

public sealed class HeadphoneAudioBoosterServiceTests
{
    [Fact]
    public async Task UnreadableEndpointReadsOffAndRefusesChanges()
    {
        Assert.False(HeadphoneAudioBoosterService.IsLoudnessEqualizationActive(null));
        Assert.False(HeadphoneAudioBoosterService.IsBassBoostActive(null));

        var (loudOk, loudMessage) = await HeadphoneAudioBoosterService.SetLoudnessEqualizationAsync(null, true);
        var (bassOk, _) = await HeadphoneAudioBoosterService.SetBassBoostAsync("{0.0.0.00000000}.{11111111-2222-3333-4444-555555555555}", false);

        Assert.False(loudOk);
        Assert.NotEmpty(loudMessage);
        Assert.False(bassOk);
    }
}
