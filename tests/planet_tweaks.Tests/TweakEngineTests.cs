using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Models;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>A registry in a dictionary; records every write and can throw per hive.</summary>
internal sealed class FakeRegistry : IRegistryStore
{
    public readonly Dictionary<(RegistryHive, string, string), object?> Values = new();
    public readonly List<(RegistryHive Hive, string Path, string Name, object? Value, RegistryValueKind Kind)> Writes = new();
    public RegistryHive? FailingHive;
    public bool ThrowOnRead;

    private static (RegistryHive, string, string) Key(RegistryHive hive, string path, string name) => (hive, path.ToUpperInvariant(), name.ToUpperInvariant());

    public object? Read(RegistryHive hive, string path, string name)
    {
        if (ThrowOnRead) throw new UnauthorizedAccessException("Access denied");
        return Values.GetValueOrDefault(Key(hive, path, name));
    }

    public void Write(RegistryHive hive, string path, string name, object? value, RegistryValueKind kind)
    {
        if (hive == FailingHive) throw new UnauthorizedAccessException($"{hive} denied");
        Writes.Add((hive, path, name, value, kind));
        Values[Key(hive, path, name)] = value;
    }

    public void Set(string registryPath, string name, object? value)
    {
        var (hive, path) = TweakManager.SplitRegistryPath(registryPath);
        Values[Key(hive, path, name)] = value;
    }

    public object? ReadCurrentUser(string path, string name) => Read(RegistryHive.CurrentUser, path, name);
    public void WriteCurrentUser(string path, string name, object? value, RegistryValueKind kind) => Write(RegistryHive.CurrentUser, path, name, value, kind);
}

/// <summary>
/// Records each command and answers with a set result; OnRun lets a test play the command's effect,
/// Answer lets it answer each command by its arguments.
/// </summary>
internal sealed class FakeCommands : ICommandExecutor
{
    public readonly List<(string File, string Arguments)> Runs = new();
    public CommandResult Result = new(0, string.Empty, string.Empty);
    public Action<string>? OnRun;
    public Func<string, CommandResult>? Answer;

    public Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default)
    {
        Runs.Add((fileName, arguments));
        OnRun?.Invoke(arguments);
        return Task.FromResult(Answer?.Invoke(arguments) ?? Result);
    }
}

public class TweakEngineTests
{
    private static HardwareProfile Desktop() => new() { TotalRamGb = 32, IsNvidiaGpu = true, IsWindows11 = true, IsLaptop = false };

    private readonly FakeRegistry _registry = new();
    private readonly FakeCommands _commands = new();
    private readonly TweakManager _manager;

    public TweakEngineTests() => _manager = new TweakManager(_registry, _commands, Desktop());

    private static Tweak LiveTweak(string undo = "reg delete x") => new("Test Value", "d", "CPU", "Low", true, "reg add x", undo, @"HKLM\SOFTWARE\Test", false, HardwareRequirement.Any)
    {
        RegistryValueName = "Val",
        AppliedValue = 1,
        StockValue = null
    };

    private static TweakDefinition Definition(object? stock) => new()
    {
        Id = "def-test",
        Name = "Test Definition",
        RegistryPath = @"HKCU\Software\Test",
        RegistryValueName = "Speed",
        AppliedValue = 7,
        StockValue = stock,
        ValueKind = RegistryValueKind.QWord
    };

    [Fact]
    public void CatalogueHoldsEveryNamedTitleFragmentCategoryAndLocation()
    {
        var titles = _manager.Tweaks.Select(t => t.Title).Concat(_manager.Definitions.Select(d => d.Name)).ToList();
        string[] named =
        {
            // MainWindow.cs: the Random Tweaks vault
            "Disable Windows Copilot", "Bandwidth Stealing Shutoff (Delivery Optimization P2P)", "Disable Consumer Features & Ads", "Show File Extensions",
            "Enable Win32 Long Paths", "Disable Web Search in Start Menu", "Disable Sticky Keys & 5x Shift Popups", "Disable Activity History Tracking",
            "Disable Diagnostic Data Service", "Fast Startup (Hiberboot)", "Disable Windows Recall Snapshot Tracking",
            // MainWindow.13: App Optimizer groups
            "Disable Caps Lock Key (Esports WASD Lock)", "Disable Toggle Keys Beep Shortcuts", "Disable Filter Keys 8x Right Shift Prompt",
            "Disable Search Indexer Background Spikes", "Disable Edge Background Mode & Startup Boost", "Disable Google Chrome Background Mode",
            "Disable Discord In-Game Overlay", "Disable Discord Hardware Acceleration", "Disable Spotify Hardware Acceleration",
            "Disable Spotify Background Startup and Web Helper", "Disable Chromium Window & Tab Animations (Chrome)", "Disable Chromium Window & Tab Animations (Edge)",
            "Strip Win32 User Preferences Animation Mask", "Disable DWM Window Shake & Aero Snap Delay", "Disable Steam Web View Smooth Scrolling",
            "Instant Window Minimize/Maximize (0-Delay Snappy Windows)", "Disable Windows Audio Ducking (Discord Volume Lock)",
            // ProfileManagerService: the esports preset
            "Win32PrioritySeparation (Esports Standard 0x26)", "SystemResponsiveness (MMCSS Gaming Optimal 0%)", "NetworkThrottlingIndex (MMCSS Unthrottled)",
            "Disable Nagle's Algorithm (TCPNoDelay)", "TcpAckFrequency (Immediate ACK)", "Disable Game DVR", "Disable Dynamic P-State Throttling (Autonomous Mode)",
            "Disable Core Parking (Power Setting Override)", "Full Screen Exclusive Priority", "Disable Power Throttling", "Disable Telemetry & Diagnostic Data Collection"
        };
        Assert.Empty(named.Where(n => !titles.Contains(n)));
        // MainWindow.UltraProModal.cs: pack fragments, and the unsupported-reason fragments of the full card
        string[] fragments =
        {
            "DirectX Flip", "GPU Task Priority", "Game Thread Priority", "Power Throttling", "Game DVR Full System", "Win32 Priority Separation",
            "Unpark All CPU Cores", "CPU Core Parking", "MMCSS Clock Rate", "Windows Game Mode", "Pointer Precision", "Keyboard Repeat Delay",
            "Disable DWM Flush Latency", "Flatten Smooth Mouse Curves", "System Responsiveness", "USB Selective Suspend", "Global Timer Resolution",
            "IRQ Priority", "Mouse Data Queue Size", "Disable Kernel Paging", "NVIDIA", "Windows 11", "TRIM"
        };
        Assert.Empty(fragments.Where(f => !titles.Any(t => t.Contains(f, StringComparison.OrdinalIgnoreCase))));

        var categories = _manager.Tweaks.Select(t => t.Category).Concat(_manager.Definitions.Select(d => d.Category)).ToHashSet();
        Assert.Subset(categories, new HashSet<string> { "CPU", "GPU", "Network", "Input", "Windows", "Privacy & Safety", "Storage & Maintenance", "Random Tweaks", "Hone Tweaks", "App Optimizer" });
        Assert.Contains(_manager.Tweaks, t => t.Category == "Hone Tweaks" && t.Risk > RiskLevel.Low);
        Assert.Contains(_manager.Tweaks, t => t.Requirement == HardwareRequirement.Desktop);
        Assert.Contains(_manager.Tweaks, t => t.Requirement == HardwareRequirement.Laptop);
        Assert.All(_manager.Tweaks.Where(t => t.RegistryPath.Length > 0), t => Assert.True(t.RegistryPath.StartsWith(@"HKLM\") || t.RegistryPath.StartsWith(@"HKCU\"), t.Title));

        // The inspector page names these values; each has a live check with a stock value.
        foreach (var value in new[] { "SystemResponsiveness", "Win32PrioritySeparation", "NetworkThrottlingIndex" })
            Assert.Contains(_manager.Tweaks, t => t.RegistryValueName == value && t.StockValue is not null);
        Assert.Contains(_manager.Tweaks, t => t.RegistryValueName == "RawMouseThrottleDuration");
    }

    [Fact]
    public void CatalogueIdsTitlesAndNamesAreUnique()
    {
        Assert.Equal(_manager.Tweaks.Count, _manager.Tweaks.Select(t => t.Id).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Equal(_manager.Tweaks.Count, _manager.Tweaks.Select(t => t.Title).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Equal(_manager.Definitions.Count, _manager.Definitions.Select(d => d.Id).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Equal(_manager.Definitions.Count, _manager.Definitions.Select(d => d.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
    }

    [Fact]
    public void EverySearchHintOfTheEmptyResultFindsAnEntry()
    {
        // The haystack MatchesQuery builds: name, description, category and tags.
        var haystacks = _manager.Tweaks.Select(t => $"{t.Title} {t.Description} {t.Category} {t.Category}")
            .Concat(_manager.Definitions.Select(d => $"{d.Name} {d.Description} {d.Category} {string.Join(" ", d.Tags)}")).ToList();
        foreach (var hint in new[] { "Timer", "DNS", "Nvidia", "RAM", "FPS", "FilterKeys", "MSI", "Telemetry" })
            Assert.True(haystacks.Any(h => h.Contains(hint, StringComparison.OrdinalIgnoreCase)), hint);
    }

    [Fact]
    public void MaintenanceEntriesHaveNoUndoAndLiveChecksNameTheirValue()
    {
        var maintenance = _manager.Tweaks.Where(t => t.Category == "Storage & Maintenance"
            && (t.Title.StartsWith("Clear ") || t.Title.StartsWith("Purge ") || t.Title.StartsWith("Flush ") || t.Title.Contains("TRIM"))).ToList();
        Assert.NotEmpty(maintenance);
        Assert.All(maintenance, t => Assert.True(string.IsNullOrEmpty(t.UndoCmd), t.Title));
        Assert.All(_manager.Tweaks.Where(t => t.RegistryValueName is not null), t => Assert.Contains(t.RegistryValueName!, t.ApplyCmd));
    }

    [Fact]
    public void TweakConstructorParsesRiskAndDerivesTheId()
    {
        var low = new Tweak("Disable Windows Copilot", "", "Privacy & Safety", "low", true, "a", "u", "", false, HardwareRequirement.Any);
        var advanced = new Tweak("X", "", "CPU", "Advanced", true, "a", "u", "", false, HardwareRequirement.Any);
        var unknown = new Tweak("Y", "", "CPU", "whatever", true, "a", "u", "", false, HardwareRequirement.Any);

        Assert.Equal(RiskLevel.Low, low.Risk);
        Assert.Equal(RiskLevel.High, advanced.Risk);
        Assert.Equal(RiskLevel.High, unknown.Risk);
        Assert.Equal("disable-windows-copilot", low.Id);
    }

    [Fact]
    public async Task ApplyRunsTheCommandThroughCmdAndVerifiesTheValue()
    {
        _commands.OnRun = _ => _registry.Set(@"HKLM\SOFTWARE\Test", "Val", 1);

        var result = await _manager.Apply(LiveTweak());

        Assert.True(result.Success, result.Error);
        Assert.Equal(("cmd.exe", "/d /c reg add x"), Assert.Single(_commands.Runs));
        Assert.Equal(TweakStatus.Enabled, (await _manager.CheckStatus(LiveTweak())).Status);
    }

    [Fact]
    public async Task CommandTweaksReadEnabledAfterApplyAndDisabledAfterRevert()
    {
        // Every entry with an undo can be observed; only maintenance tasks (no undo) have no check.
        Assert.All(_manager.Tweaks.Where(t => !string.IsNullOrEmpty(t.UndoCmd)), t => Assert.True(t.RegistryValueName is not null || t.CheckCmd is not null, t.Title));

        // Windows as the commands see it: the TCP pacing profile and the core-parking AC index.
        string pacing = "default";
        int minCores = 10;
        _commands.Answer = args =>
        {
            if (args.Contains("pacingprofile=")) pacing = args.Contains("=off") ? "off" : "default";
            if (args.Contains("CPMINCORES ")) minCores = args.Contains("CPMINCORES 100") ? 100 : 10;
            string output = args.Contains("show global") ? $"Receive-Side Scaling State : enabled\r\nPacing Profile : {pacing}\r\n"
                : args.Contains("/qh") ? $"    Current AC Power Setting Index: 0x{minCores:x8}\r\n    Current DC Power Setting Index: 0x{minCores:x8}\r\n" : "";
            return new CommandResult(0, output, "");
        };

        foreach (var title in new[] { "Disable TCP Pacing (ExitLag Packet Flow)", "Unpark All CPU Cores (CPU Core Parking Min 100%)" })
        {
            var tweak = _manager.Tweaks.Single(t => t.Title == title);
            Assert.Equal(TweakStatus.Disabled, (await _manager.CheckStatus(tweak)).Status);
            Assert.True((await _manager.Apply(tweak)).Success, title);
            Assert.Equal(TweakStatus.Enabled, (await _manager.CheckStatus(tweak)).Status);
            Assert.True((await _manager.Revert(tweak)).Success, title);
            Assert.Equal(TweakStatus.Disabled, (await _manager.CheckStatus(tweak)).Status);
        }
    }

    [Fact]
    public void ServiceAndRunValueStepsCannotFailTheWriteBeforeThem()
    {
        // cmd gives a chain the exit code of its last step: a service step or the Run value delete
        // runs only once the write succeeded, and then the chain ends with exit code 0.
        var steps = _manager.Tweaks.SelectMany(t => new[] { t.ApplyCmd, t.UndoCmd })
            .Where(c => c.Contains("sc stop") || c.Contains("sc start") || c.Contains(@"CurrentVersion\Run")).ToList();
        Assert.Equal(6, steps.Count);
        Assert.All(steps, c => Assert.Matches(@"^[^&]+ && \((sc (stop|start) \w+|reg delete .+ /v Spotify /f) & exit /b 0\)$", c));
    }

    [Fact]
    public async Task ApplyAndRevertFailures()
    {
        _commands.Result = new CommandResult(1, string.Empty, "Access is denied.");
        var denied = await _manager.Apply(LiveTweak());
        Assert.False(denied.Success);
        Assert.Equal("Access is denied.", denied.Error);

        // The command succeeds, but the value never appears.
        _commands.Result = new CommandResult(0, string.Empty, string.Empty);
        var unverified = await _manager.Apply(LiveTweak());
        Assert.False(unverified.Success);
        Assert.Contains("verification", unverified.Error);

        // Without a live check only the exit code counts.
        var plain = new Tweak("Plain", "", "CPU", "Low", true, "echo hi", "", "", false, HardwareRequirement.Any);
        Assert.True((await _manager.Apply(plain)).Success);

        _commands.Runs.Clear();
        var noUndo = await _manager.Revert(plain);
        Assert.False(noUndo.Success);
        Assert.Empty(_commands.Runs);
    }

    [Fact]
    public async Task RevertSucceedsWhenTheValueIsBackAtStock()
    {
        _registry.Set(@"HKLM\SOFTWARE\Test", "Val", 1);
        _commands.OnRun = _ => _registry.Set(@"HKLM\SOFTWARE\Test", "Val", null);

        var result = await _manager.Revert(LiveTweak());

        Assert.True(result.Success, result.Error);
        Assert.Equal("/d /c reg delete x", _commands.Runs.Single().Arguments);
    }

    [Fact]
    public async Task DefinitionApplyWritesTheValueAndItsKind()
    {
        var result = await _manager.ApplyAsync(Definition(3));

        Assert.True(result.Success, result.Error);
        var write = Assert.Single(_registry.Writes);
        Assert.Equal((RegistryHive.CurrentUser, @"Software\Test", "Speed", (object?)7, RegistryValueKind.QWord), write);
    }

    [Fact]
    public async Task DefinitionRestoreWritesDeletesOrLeavesAbsentValues()
    {
        _registry.Set(@"HKCU\Software\Test", "Speed", 7);
        var written = await _manager.RestoreAsync(Definition(3), new TweakState(TweakStatus.Disabled, "Stock Configuration", 3));
        Assert.True(written.Success, written.Error);
        Assert.Equal(3, _registry.Writes.Single().Value);
        Assert.Empty(_commands.Runs);

        _commands.OnRun = _ => _registry.Set(@"HKCU\Software\Test", "Speed", null);
        var deleted = await _manager.RestoreAsync(Definition(null), new TweakState(TweakStatus.Disabled, "Stock Configuration"));
        Assert.True(deleted.Success, deleted.Error);
        Assert.Equal(("cmd.exe", "/d /c reg.exe delete \"HKCU\\Software\\Test\" /v Speed /f"), _commands.Runs.Single());

        _commands.Runs.Clear();
        var absent = await _manager.RestoreAsync(Definition(null), new TweakState(TweakStatus.Disabled, "Stock Configuration"));
        Assert.True(absent.Success);
        Assert.Empty(_commands.Runs);
        Assert.Single(_registry.Writes);
    }

    [Fact]
    public async Task StatusOfAThrowingRegistryIsErrorAndLiveCountsFollowTheRegistry()
    {
        var copilot = _manager.Tweaks.Single(t => t.Title == "Disable Windows Copilot");
        var hags = _manager.Definitions.Single(d => d.Name.StartsWith("Hardware-Accelerated GPU Scheduling"));
        _registry.Set(copilot.RegistryPath, copilot.RegistryValueName!, 1);
        _registry.Set(hags.RegistryPath, hags.RegistryValueName!, 2);
        // A value present but not at its applied setting is not counted.
        var gameDvr = _manager.Tweaks.Single(t => t.Title == "Disable Game DVR");
        _registry.Set(gameDvr.RegistryPath, gameDvr.RegistryValueName!, 1);

        Assert.Equal(2, _manager.CountLiveAppliedTweaks());
        var (ids, titles) = _manager.GetLiveAppliedTweakDetails();
        Assert.Equal(new[] { copilot.Id, hags.Id }, ids);
        Assert.Equal(new[] { copilot.Title, hags.Name }, titles);

        _registry.ThrowOnRead = true;
        Assert.Equal(TweakStatus.Error, (await _manager.CheckStatus(copilot)).Status);
    }

    [Fact]
    public void HardwareRulesMarkUnsupportedEntries()
    {
        var laptop = new HardwareProfile { TotalRamGb = 8, IsLaptop = true, IsNvidiaGpu = false, IsWindows11 = true };
        Assert.False(laptop.IsTweakSafeAndSupported("Any Title", "", HardwareRequirement.Desktop));
        Assert.True(laptop.IsTweakSafeAndSupported("Any Title", "", HardwareRequirement.Laptop));
        Assert.False(laptop.IsTweakSafeAndSupported("Disable Kernel Paging (X)", "", HardwareRequirement.Any));
        Assert.False(laptop.IsTweakSafeAndSupported("Disable NVIDIA Telemetry", "", HardwareRequirement.Any));
        Assert.False(Desktop().Supports(HardwareRequirement.Laptop));

        var onLaptop = new TweakManager(_registry, _commands, laptop);
        Assert.All(onLaptop.Tweaks.Where(t => t.Requirement == HardwareRequirement.Desktop || t.Title.Contains("NVIDIA") || t.Title.Contains("Disable Kernel Paging")),
            t => Assert.False(t.IsSupported, t.Title));
        Assert.All(_manager.Tweaks.Where(t => t.Requirement != HardwareRequirement.Laptop), t => Assert.True(t.IsSupported, t.Title));
    }
}

public class TweakWatchdogTests
{
    private readonly FakeRegistry _registry = new();
    private readonly AppSettings _settings = new() { WatchdogMouseQueueTarget = 0, AutoEnforce1To1Mouse = true, EnableHourlyWatchdog = true };

    private void SetAllAtTarget()
    {
        _registry.Set(@"HKLM\SYSTEM\CurrentControlSet\Services\mouclass\Parameters", "MouseDataQueueSize", 0);
        _registry.Set(@"HKCU\Control Panel\Mouse", "MouseSensitivity", "10");
        foreach (var name in new[] { "MouseSpeed", "MouseThreshold1", "MouseThreshold2" })
            _registry.Set(@"HKCU\Control Panel\Mouse", name, "0");
    }

    [Fact]
    public async Task DriftedValuesAreRewrittenAndCounted()
    {
        SetAllAtTarget();
        _registry.Set(@"HKLM\SYSTEM\CurrentControlSet\Services\mouclass\Parameters", "MouseDataQueueSize", 100);
        _registry.Set(@"HKCU\Control Panel\Mouse", "MouseSpeed", "1");

        var (checkedCount, fixedCount, results) = await new TweakWatchdogService(_registry, _settings).EnforceWatchdogRulesAsync(false);

        Assert.Equal(5, checkedCount);
        Assert.Equal(2, fixedCount);
        Assert.Equal(2, results.Count);
        Assert.Contains((RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Services\mouclass\Parameters", "MouseDataQueueSize", (object?)0, RegistryValueKind.DWord), _registry.Writes);
        Assert.Contains((RegistryHive.CurrentUser, @"Control Panel\Mouse", "MouseSpeed", (object?)"0", RegistryValueKind.String), _registry.Writes);
    }

    [Fact]
    public async Task ValuesAtTargetOrAScheduledRunWhileOffWriteNothing()
    {
        SetAllAtTarget();
        var atTarget = await new TweakWatchdogService(_registry, _settings).EnforceWatchdogRulesAsync(true);
        Assert.Equal(0, atTarget.Fixed);

        var empty = new FakeRegistry();
        _settings.EnableHourlyWatchdog = false;
        var off = await new TweakWatchdogService(empty, _settings).EnforceWatchdogRulesAsync(true);
        Assert.Equal((0, 0), (off.Checked, off.Fixed));
        Assert.Empty(empty.Writes);
    }

    [Fact]
    public async Task AFailingHklmWriteIsListedAndHkcuIsStillFixed()
    {
        _registry.FailingHive = RegistryHive.LocalMachine;

        var (_, fixedCount, results) = await new TweakWatchdogService(_registry, _settings).EnforceWatchdogRulesAsync(false);

        Assert.Equal(4, fixedCount);
        Assert.Contains(results, r => r.StartsWith("MouseDataQueueSize") && r.Contains("denied"));
        Assert.Equal(4, _registry.Writes.Count(w => w.Hive == RegistryHive.CurrentUser));
    }
}

public class TweakInspectorTests
{
    private readonly FakeRegistry _registry = new();
    private readonly FakeCommands _commands = new();
    private readonly TweakManager _manager;

    public TweakInspectorTests()
    {
        _manager = new TweakManager(_registry, _commands, new HardwareProfile { TotalRamGb = 16 });
        TweakInspectorService.Instance = new TweakInspectorService(_registry, _commands);
    }

    private Tweak ByValue(string name) => _manager.Tweaks.First(t => t.RegistryValueName == name);

    [Fact]
    public async Task ScanReportsOnlyChangedValuesWithTheirSource()
    {
        var responsiveness = ByValue("SystemResponsiveness");     // stock 20
        var priority = ByValue("Win32PrioritySeparation");       // stock 2
        var throttle = ByValue("RawMouseThrottleDuration");      // absent on stock
        var copilot = _manager.Tweaks.Single(t => t.Title == "Disable Windows Copilot");
        _registry.Set(responsiveness.RegistryPath, "SystemResponsiveness", 20);
        // 0x2A is the definition's value at the tweak's location: the entry is named after it.
        _registry.Set(priority.RegistryPath, "Win32PrioritySeparation", 0x2A);
        _registry.Set(throttle.RegistryPath, "RawMouseThrottleDuration", 5);

        var report = await TweakInspectorService.Instance.ScanAppliedTweaksAsync(_manager);

        Assert.Equal(2, report.DetectedTweaks.Count);
        var separation = report.DetectedTweaks.Single(d => d.ValueName == "Win32PrioritySeparation");
        Assert.Equal(("Win32 Priority Separation (Balanced FPS 0x2A)", "Planet Tweaks"), (separation.Title, separation.ProbableSource));
        Assert.Equal("Other tool / manual", report.DetectedTweaks.Single(d => d.ValueName == "RawMouseThrottleDuration").ProbableSource);
        Assert.DoesNotContain(report.DetectedTweaks, d => d.ValueName == copilot.RegistryValueName);
        int locations = _manager.Tweaks.Select(t => (t.RegistryPath, t.RegistryValueName)).Concat(_manager.Definitions.Select(d => (d.RegistryPath, d.RegistryValueName)))
            .Where(l => l.RegistryValueName is not null).Distinct().Count();
        Assert.Equal(locations, report.TotalCheckedLocations);
    }

    [Fact]
    public async Task RollbackWritesStockOrDeletesAndCountsSuccesses()
    {
        var withStock = new DetectedTweak { RegistryPath = @"HKLM\SOFTWARE\A", ValueName = "V", StockValue = 20, ValueKind = RegistryValueKind.DWord };
        var absentOnStock = new DetectedTweak { RegistryPath = @"HKCU\Software\B", ValueName = "W", StockValue = null };
        _registry.Set(withStock.RegistryPath, "V", 0);
        _registry.Set(absentOnStock.RegistryPath, "W", 1);
        _commands.OnRun = args => { if (args.Contains("HKCU\\Software\\B")) _registry.Set(absentOnStock.RegistryPath, "W", null); };

        Assert.Equal(2, await TweakInspectorService.RollbackAllAppliedTweaksAsync(new[] { withStock, absentOnStock }));
        Assert.Equal((RegistryHive.LocalMachine, "SOFTWARE\\A", "V", (object?)20, RegistryValueKind.DWord), _registry.Writes.Single());
        Assert.Contains("reg.exe delete \"HKCU\\Software\\B\" /v \"W\" /f", _commands.Runs.Single().Arguments);

        // A delete that does not take leaves the value, so the rollback reports failure.
        _commands.OnRun = null;
        _registry.Set(absentOnStock.RegistryPath, "W", 1);
        Assert.False(await TweakInspectorService.RollbackTweakAsync(absentOnStock));
    }
}

public class DeepCleanerTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "planet_tweaks_junk_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, true);
    }

    [Fact]
    public async Task ScanMeasuresAndCleanDeletesAndCountsFreedBytes()
    {
        Directory.CreateDirectory(Path.Combine(_root, "a", "nested"));
        Directory.CreateDirectory(Path.Combine(_root, "b"));
        File.WriteAllBytes(Path.Combine(_root, "a", "one.tmp"), new byte[100]);
        File.WriteAllBytes(Path.Combine(_root, "a", "nested", "two.tmp"), new byte[50]);
        File.WriteAllBytes(Path.Combine(_root, "b", "keep.tmp"), new byte[7]);
        var service = new DeepCleanerService();
        var targets = new[]
        {
            new JunkCategory("a", "A", "", new[] { Path.Combine(_root, "a"), Path.Combine(_root, "missing") }, 0, 0),
            new JunkCategory("b", "B", "", new[] { Path.Combine(_root, "b") }, 0, 0)
        };

        var scan = await service.ScanAsync(targets);
        Assert.Equal((157L, 3), (scan.TotalSizeBytes, scan.TotalFiles));
        Assert.Equal((150L, 2), (scan.Categories[0].SizeBytes, scan.Categories[0].FileCount));

        var (freed, deleted) = await service.CleanAsync(new[] { scan.Categories[0] });
        Assert.Equal((150L, 2), (freed, deleted));
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(_root, "a")));
        Assert.True(File.Exists(Path.Combine(_root, "b", "keep.tmp")));
    }
}
