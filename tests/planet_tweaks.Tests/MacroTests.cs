using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

[Collection("AppData")]
public class MacroManagerTests
{
    private static string MacrosFile => Path.Combine(TestEnvironment.AppFolder, "macros.json");

    public MacroManagerTests()
    {
        if (File.Exists(MacrosFile)) File.Delete(MacrosFile);
    }

    [Fact]
    public void NoFileOrCorruptFileGivesAnEmptyList()
    {
        Assert.Empty(new MacroManager().Macros);

        Directory.CreateDirectory(TestEnvironment.AppFolder);
        File.WriteAllText(MacrosFile, "[{ not json");
        Assert.Empty(new MacroManager().Macros);
    }

    [Fact]
    public void AddedMacroIsReloadedWithItsFields()
    {
        var macro = new MacroDefinition { Name = "Jump spam", ActivationKey = "F7", ActionKey = "Space", DelayMs = 45, RepeatCount = 12, IsToggleMode = true, IsEnabled = false };
        new MacroManager().AddMacro(macro);

        var loaded = Assert.Single(new MacroManager().Macros);
        Assert.Equal(macro.Id, loaded.Id);
        Assert.Equal(("Jump spam", "F7", "Space", 45, 12, true, false),
            (loaded.Name, loaded.ActivationKey, loaded.ActionKey, loaded.DelayMs, loaded.RepeatCount, loaded.IsToggleMode, loaded.IsEnabled));
    }

    [Fact]
    public void SameIdReplacesAndRemoveDeletes()
    {
        var manager = new MacroManager();
        var first = new MacroDefinition { Name = "First" };
        var other = new MacroDefinition { Name = "Other" };
        manager.AddMacro(first);
        manager.AddMacro(other);
        manager.AddMacro(new MacroDefinition { Id = first.Id, Name = "Renamed" });

        Assert.Equal(new[] { "Renamed", "Other" }, manager.Macros.Select(m => m.Name));

        manager.RemoveMacro(first.Id);
        Assert.Equal(new[] { other.Id }, new MacroManager().Macros.Select(m => m.Id));
    }

    [Fact]
    public void LoadedValuesAreClamped()
    {
        Directory.CreateDirectory(TestEnvironment.AppFolder);
        File.WriteAllText(MacrosFile, "[{\"Name\":\"Wild\",\"DelayMs\":9000,\"RepeatCount\":0,\"SecondaryDelayMs\":0}]");

        var loaded = Assert.Single(new MacroManager().Macros);
        Assert.Equal((2000, 1, 1), (loaded.DelayMs, loaded.RepeatCount, loaded.SecondaryDelayMs));
    }
}

public class MacroDefinitionTests
{
    [Fact]
    public void ValidateDelayUsesNormalOrCloudBounds()
    {
        var normal = new MacroDefinition { DelayMs = 5, SecondaryDelayMs = 300 };
        normal.ValidateDelay();
        Assert.Equal((5, 300), (normal.DelayMs, normal.SecondaryDelayMs));

        var cloud = new MacroDefinition { IsCloudMode = true, DelayMs = 5, SecondaryDelayMs = 300 };
        cloud.ValidateDelay();
        Assert.Equal((15, 100), (cloud.DelayMs, cloud.SecondaryDelayMs));

        var high = new MacroDefinition { DelayMs = 5000, SecondaryDelayMs = 0 };
        high.ValidateDelay();
        Assert.Equal((2000, 1), (high.DelayMs, high.SecondaryDelayMs));
    }

    [Fact]
    public void OnlyDragMayHaveZeroDelay()
    {
        var drag = new MacroDefinition { MacroType = "DRAG", IsCloudMode = true, DelayMs = 0 };
        drag.ValidateDelay();
        Assert.Equal(0, drag.DelayMs);

        var custom = new MacroDefinition { DelayMs = 0 };
        custom.ValidateDelay();
        Assert.Equal(1, custom.DelayMs);
    }

    [Fact]
    public void CountsAndIntervalsAreBounded()
    {
        var low = new MacroDefinition { RepeatCount = 0, AfkIntervalMinutes = 90, SpamIntervalMinutes = 0 };
        low.ValidateDelay();
        Assert.Equal((1, 59, 1), (low.RepeatCount, low.AfkIntervalMinutes, low.SpamIntervalMinutes));

        var high = new MacroDefinition { RepeatCount = 5000 };
        high.ValidateDelay();
        Assert.Equal(1000, high.RepeatCount);
    }

    [Fact]
    public void BuildPassSendsTheActionKeyWhenThereAreNoSteps()
    {
        var pass = MacroManager.BuildPass(new MacroDefinition { ActionKey = "E", DelayMs = 40 });
        Assert.Equal(new[] { ("E", 40) }, pass);
    }

    [Fact]
    public void BuildPassSendsStepsInOrderThenTheResetKey()
    {
        var macro = new MacroDefinition
        {
            ActionKey = "Space",
            ResetKey = "F",
            SecondaryDelayMs = 25,
            SequenceSteps = { new MacroActionStep { Key = "Q", DelayMs = 5 }, new MacroActionStep { Key = "LButton", DelayMs = 12 } }
        };
        Assert.Equal(new[] { ("Q", 5), ("LButton", 12), ("F", 25) }, MacroManager.BuildPass(macro));
    }
}

[Collection("AppData")]
public class MacroEngineTests
{
    private static readonly MacroExecutionService Engine = MacroExecutionService.Instance;

    public MacroEngineTests()
    {
        var file = Path.Combine(TestEnvironment.AppFolder, "macros.json");
        if (File.Exists(file)) File.Delete(file);
        Engine.IsEnabled = true;
        FastInputService.IsRecordingKey = false;
    }

    private static MacroManager ManagerWith(params MacroDefinition[] macros)
    {
        var manager = new MacroManager();
        foreach (var macro in macros) manager.AddMacro(macro);
        return manager;
    }

    private static void Press(string key)
    {
        Engine.OnKeyInput(key, true);
        Engine.OnKeyInput(key, false);
    }

    [Fact]
    public void ToggleMacroStartsAndTheNextPressStopsIt()
    {
        var loop = new MacroDefinition { ActivationKey = "F6", IsToggleMode = true, IsEnabled = true };
        var manager = ManagerWith(loop);

        Engine.OnKeyInput("f6", true);
        Assert.True(manager.IsRunning(loop.Id));
        // An auto-repeat down while the key is held does not stop it.
        Engine.OnKeyInput("F6", true);
        Assert.True(manager.IsRunning(loop.Id));
        Engine.OnKeyInput("F6", false);

        Press("F6");
        Assert.False(manager.IsRunning(loop.Id));
    }

    [Fact]
    public async Task CountedMacroStopsAfterItsPasses()
    {
        var burst = new MacroDefinition { ActivationKey = "F8", RepeatCount = 3, DelayMs = 1, IsEnabled = true };
        var manager = ManagerWith(burst);

        Press("F8");
        Assert.True(manager.IsRunning(burst.Id));
        for (int i = 0; i < 100 && manager.IsRunning(burst.Id); i++) await Task.Delay(50);
        Assert.False(manager.IsRunning(burst.Id));
    }

    [Fact]
    public void NothingRunsWhileTheEngineIsOffOrAKeyIsRecorded()
    {
        var loop = new MacroDefinition { ActivationKey = "F9", IsToggleMode = true, IsEnabled = true };
        var manager = ManagerWith(loop);

        Engine.IsEnabled = false;
        Press("F9");
        Assert.False(manager.IsRunning(loop.Id));

        Engine.IsEnabled = true;
        FastInputService.IsRecordingKey = true;
        try
        {
            Press("F9");
            Assert.False(manager.IsRunning(loop.Id));
        }
        finally
        {
            FastInputService.IsRecordingKey = false;
        }
    }

    [Fact]
    public void StopAllMacrosStopsEveryRun()
    {
        var a = new MacroDefinition { ActivationKey = "F10", IsToggleMode = true, IsEnabled = true };
        var b = new MacroDefinition { ActivationKey = "F11", IsToggleMode = true, IsEnabled = true };
        var manager = ManagerWith(a, b);
        Press("F10");
        Press("F11");
        Assert.True(manager.IsRunning(a.Id) && manager.IsRunning(b.Id));

        manager.StopAllMacros();
        Assert.False(manager.IsRunning(a.Id) || manager.IsRunning(b.Id));
    }

    [Fact]
    public void HookDemandFollowsEnabledMacrosAndTheEngine()
    {
        var manager = ManagerWith(new MacroDefinition { ActivationKey = "F6", IsEnabled = true });
        Assert.True(FastInputService.MacroHookDemand);
        Assert.False(FastInputService.MacroMouseDemand);

        manager.AddMacro(new MacroDefinition { ActivationKey = "XButton1", IsEnabled = true });
        Assert.True(FastInputService.MacroMouseDemand);

        Engine.IsEnabled = false;
        Assert.False(FastInputService.MacroHookDemand || FastInputService.MacroMouseDemand);
    }
}
