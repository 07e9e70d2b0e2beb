using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// Key names, the remapper, Snap Tap and hook demand. FastInputService and the keyboard
/// services are process-wide, so these run in the AppData collection, one at a time.
/// </summary>
[Collection("AppData")]
public class KeyboardInputTests
{
    public KeyboardInputTests()
    {
        FastInputService.IsRecordingKey = false;
        FastInputService.IsAntiGhostingTestActive = false;
        FastInputService.IsSnapTapEnabled = false;
        FastInputService.IsSnapTapForwardBackEnabled = false;
        FastInputService.ResetSnapTapState();
    }

    [Theory]
    [InlineData("  lshiftkey ", "LShift")]
    [InlineData("RShiftKey", "RShift")]
    [InlineData("LMenu", "LAlt")]
    [InlineData("Alt (Right)", "RAlt")]
    [InlineData("Ctrl (Right)", "RCtrl")]
    [InlineData("Win (Right)", "RWin")]
    [InlineData("ShiftKey", "Shift")]
    [InlineData("Control", "Ctrl")]
    [InlineData("D7", "7")]
    [InlineData("q", "Q")]
    [InlineData("f1", "F1")]
    [InlineData("Capital", "CapsLock")]
    [InlineData("Return", "Enter")]
    [InlineData("Back", "Backspace")]
    [InlineData("Esc", "Escape")]
    [InlineData("Prior", "PageUp")]
    [InlineData("Next", "PageDown")]
    [InlineData("-", "OemMinus")]
    [InlineData("[", "OemOpenBrackets")]
    [InlineData("`", "OemTilde")]
    [InlineData("Num *", "Multiply")]
    [InlineData("LClick", "LButton")]
    [InlineData("MClick", "MButton")]
    [InlineData("Mouse4", "XButton1")]
    [InlineData("Mouse5", "XButton2")]
    [InlineData("ctrl+shift+s", "Ctrl+Shift+S")]
    [InlineData("Disable", "Disable")]
    [InlineData("None", "None")]
    [InlineData("Foo", "Foo")]
    public void NormalizeKeyNameGivesTheOneForm(string input, string expected)
    {
        Assert.Equal(expected, FastInputService.NormalizeKeyName(input));
    }

    [Fact]
    public void MouseAndMediaKeysAreRecognisedUnderAnySpelling()
    {
        Assert.True(FastInputService.IsMouseInput("Mouse5"));
        Assert.True(FastInputService.IsMouseInput("RButton"));
        Assert.False(FastInputService.IsMouseInput("F"));
        Assert.True(FastInputService.IsMediaKey("MediaPlayPause"));
        Assert.True(FastInputService.IsMediaKey("volumeup"));
        Assert.False(FastInputService.IsMediaKey("F9"));
    }

    [Fact]
    public void EveryScancodeMapReadBackNameCanBeKernelRemapped()
    {
        string[] readBackNames =
        {
            "Escape", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "-", "=", "Backspace", "Tab",
            "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P", "[", "]", "Enter", "Ctrl (Left)",
            "A", "S", "D", "F", "G", "H", "J", "K", "L", ";", "'", "`", "Shift (Left)", "\\",
            "Z", "X", "C", "V", "B", "N", "M", ",", ".", "/", "Shift (Right)", "Num *", "Alt (Left)", "Space",
            "CapsLock", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12",
            "Pause", "ScrollLock", "Ctrl (Right)", "Alt (Right)",
            "Home", "Up", "PageUp", "Left", "Right", "End", "Down", "PageDown", "Insert", "Delete",
            "Win (Left)", "Win (Right)", "Apps",
            // A code with no name, as the registry import spells it.
            "0x0056"
        };
        Assert.All(readBackNames, name => Assert.True(KeyboardManagerService.CanKernelRemap(name), name));
        Assert.False(KeyboardManagerService.CanKernelRemap("MediaPlayPause"));
    }

    [Fact]
    public async Task AddedHookRemapSwallowsTheSourceAndCanBeToggledRemovedAndUndone()
    {
        var kms = KeyboardManagerService.Instance;
        await kms.ClearAllRemapsAsync();
        kms.SetMasterEnabled(false);

        await kms.AddRemapAsync("capital", "f");
        var entry = Assert.Single(kms.RemapEntries);
        Assert.Equal(("CapsLock", "F", RemapMode.Hook, true), (entry.OriginalKey, entry.RemappedKey, entry.Mode, entry.IsEnabled));
        Assert.True(kms.IsEnabled);
        Assert.Contains("CapsLock", File.ReadAllText(Path.Combine(TestEnvironment.AppFolder, "key_remaps.json")));

        // A key mapped onto itself is ignored.
        await kms.AddRemapAsync("F", "f");
        Assert.Single(kms.RemapEntries);

        var handler = FastInputService.KeyRemapHandler!;
        Assert.True(handler("CapsLock", true));
        Assert.True(handler("CapsLock", false));
        Assert.False(handler("Q", true));
        FastInputService.IsRecordingKey = true;
        Assert.False(handler("CapsLock", true));
        FastInputService.IsRecordingKey = false;

        await kms.ToggleRemapAsync(entry.Id, false);
        Assert.False(handler("CapsLock", true));
        await kms.RemoveRemapAsync(entry.Id);
        Assert.Empty(kms.RemapEntries);

        Assert.True(await kms.UndoLastActionAsync());
        Assert.False(Assert.Single(kms.RemapEntries).IsEnabled);

        await kms.ApplyPresetAsync("media_next", RemapMode.Kernel);
        var media = kms.RemapEntries.Single(r => r.OriginalKey == "F9");
        Assert.Equal(("MediaNextTrack", RemapMode.Hook), (media.RemappedKey, media.Mode));
        await kms.ClearAllRemapsAsync();
    }

    [Fact]
    public void SnapTapReleasesTheOlderDirectionAndResumesIt()
    {
        FastInputService.IsSnapTapEnabled = true;
        int before = FastInputService.SnapTapCounterStrafeCount;

        Assert.False(FastInputService.SnapTapStep("A", true));
        Assert.False(FastInputService.SnapTapStep("D", true));
        Assert.Equal(before + 1, FastInputService.SnapTapCounterStrafeCount);
        // Auto-repeat of the newer key is no new counter-strafe.
        Assert.False(FastInputService.SnapTapStep("D", true));
        Assert.Equal(before + 1, FastInputService.SnapTapCounterStrafeCount);
        // Releasing the newer key puts the older one down again, so its later up passes.
        Assert.False(FastInputService.SnapTapStep("D", false));
        Assert.False(FastInputService.SnapTapStep("A", false));

        // Releasing the older key first: its up was already sent, so the physical one is swallowed.
        Assert.False(FastInputService.SnapTapStep("A", true));
        Assert.False(FastInputService.SnapTapStep("D", true));
        Assert.True(FastInputService.SnapTapStep("A", false));
        Assert.False(FastInputService.SnapTapStep("D", false));
        Assert.Equal(before + 2, FastInputService.SnapTapCounterStrafeCount);
    }

    [Fact]
    public void SnapTapHandlesWAndSOnlyWithForwardBackAndForgetsOnReset()
    {
        FastInputService.IsSnapTapEnabled = true;
        int before = FastInputService.SnapTapCounterStrafeCount;
        FastInputService.SnapTapStep("W", true);
        FastInputService.SnapTapStep("S", true);
        Assert.Equal(before, FastInputService.SnapTapCounterStrafeCount);
        FastInputService.ResetSnapTapState();

        FastInputService.IsSnapTapForwardBackEnabled = true;
        FastInputService.SnapTapStep("W", true);
        FastInputService.SnapTapStep("S", true);
        Assert.Equal(before + 1, FastInputService.SnapTapCounterStrafeCount);

        // After a reset the held W is forgotten: its up passes and the counter stays.
        FastInputService.ResetSnapTapState();
        Assert.False(FastInputService.SnapTapStep("W", false));
        Assert.Equal(before + 1, FastInputService.SnapTapCounterStrafeCount);

        FastInputService.IsSnapTapEnabled = false;
        Assert.False(FastInputService.SnapTapStep("A", true));
        Assert.False(FastInputService.SnapTapStep("D", true));
        Assert.Equal(before + 1, FastInputService.SnapTapCounterStrafeCount);
    }

    [Fact]
    public void SnapTapServiceSetsTheHookFlagsAndSavesAndIgnoresACorruptFile()
    {
        var svc = SnapTapService.Instance;
        string path = Path.Combine(TestEnvironment.AppFolder, "snap_tap.json");
        try
        {
            svc.SetEnabled(true);
            svc.SetForwardBack(true);
            Assert.True(FastInputService.IsSnapTapEnabled);
            Assert.True(FastInputService.IsSnapTapForwardBackEnabled);
            var saved = System.Text.Json.JsonSerializer.Deserialize<SnapTapConfig>(File.ReadAllText(path))!;
            Assert.True(saved.IsEnabled && saved.EnableForwardBack);

            File.WriteAllText(path, "{ not json");
            svc.Load();
            Assert.True(svc.Config.IsEnabled);
        }
        finally
        {
            svc.SetForwardBack(false);
            svc.SetEnabled(false);
        }
        Assert.False(FastInputService.IsSnapTapEnabled);
    }

    [Fact]
    public async Task HookDemandFollowsSnapTapTesterAndRecording()
    {
        await KeyboardManagerService.Instance.ClearAllRemapsAsync();
        AppSettings.Instance.EnablePanicKey = false;
        CrosshairService.Instance.IsEnabled = false;
        // A macro test run before this one may leave its demand set.
        FastInputService.MacroHookDemand = FastInputService.MacroMouseDemand = false;

        Assert.False(FastInputService.IsHookNeeded(out bool mouse));
        Assert.False(mouse);

        FastInputService.IsSnapTapEnabled = true;
        Assert.True(FastInputService.IsHookNeeded(out mouse));
        Assert.False(mouse);
        FastInputService.IsSnapTapEnabled = false;

        FastInputService.IsAntiGhostingTestActive = true;
        Assert.True(FastInputService.IsHookNeeded(out mouse));
        Assert.True(mouse);
        FastInputService.IsAntiGhostingTestActive = false;

        FastInputService.IsRecordingKey = true;
        Assert.True(FastInputService.IsHookNeeded(out mouse));
        Assert.True(mouse);
        FastInputService.IsRecordingKey = false;
    }
}
