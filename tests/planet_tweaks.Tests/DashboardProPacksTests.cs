/*
 * Tests UltraProTweaksService pack generation, apply and revert over the real catalogue in
 * TweakManager. The manager writes to FakeRegistry, an in-memory dictionary, and runs commands
 * through FakeCommands, which records each call and fails any command containing "fail". Apply
 * first asks SystemRestoreService, over the same FakeCommands, for a restore point, then applies
 * only supported items and reports progress as (index, total, name). The Dashboard's score is
 * checked with CountLiveAppliedTweaks on registry values set by the test. The timer, memory and
 * hardware tests expect a host that is not Windows.
 */
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// The UPT packs over the real catalogue and TweakManager, with recording fakes for the registry
/// and commands; the Dashboard's score and the off-Windows behaviour of its services.
/// </summary>
public class DashboardProPacksTests
{
    private static readonly SystemSnapshot Snapshot = new("Windows 11", "Test CPU 9000X", "Test GPU 5090", "32 GB", "1 TB", "Balanced", "PC");

    /// <summary>
    /// The laptop profile makes Desktop-only catalogue entries unsupported. Desktop() differs in
    /// IsLaptop and RAM, and keeps those entries supported.
    /// </summary>
    private static HardwareProfile Laptop() => new() { TotalRamGb = 16, IsLaptop = true, IsNvidiaGpu = true, IsWindows11 = true };

    private static HardwareProfile Desktop() => new() { TotalRamGb = 32, IsLaptop = false, IsNvidiaGpu = true, IsWindows11 = true };

    [Fact]
    public void MaxFpsOnLaptopTakesCatalogueEntriesAndMarksDesktopOnlyUnsupported()
    {
        var hw = Laptop();
        var manager = new TweakManager(new FakeRegistry(), new FakeCommands(), hw);

        var profile = new UltraProTweaksService().GenerateProfile(manager, Snapshot, hw, OptimizationProfileType.MaxFps);

        Assert.NotEmpty(profile.Items);
        // Each item wraps an object that is in the manager's catalogue, not a copy built by the
        // pack.
        Assert.All(profile.Items, i => Assert.True(manager.Tweaks.Contains(i.TweakObject) || manager.Definitions.Contains(i.TweakObject)));
        var desktopOnly = profile.Items.Where(i => i.TweakObject is Tweak { Requirement: HardwareRequirement.Desktop }
            || i.TweakObject is TweakDefinition { Requirement: HardwareRequirement.Desktop }).ToList();
        Assert.NotEmpty(desktopOnly);
        // On a laptop, every Desktop-only entry is kept in the pack but marked unsupported.
        Assert.All(desktopOnly, i => Assert.False(i.IsSupported));
        Assert.Contains(profile.Items, i => i.IsSupported);
        Assert.Contains("Test CPU 9000X", profile.HardwareSummary);
    }

    [Fact]
    public void AllInOneHoldsEveryPacksItemsOnce()
    {
        var hw = Desktop();
        var manager = new TweakManager(new FakeRegistry(), new FakeCommands(), hw);
        var service = new UltraProTweaksService();

        var all = service.GenerateProfile(manager, Snapshot, hw, OptimizationProfileType.AllInOne).Items.Select(i => i.TweakObject).ToList();

        // An equal count after Distinct means no catalogue object appears twice in AllInOne.
        Assert.Equal(all.Count, all.Distinct().Count());
        // Every profile type is checked, AllInOne included: each one is non-empty and contained in
        // AllInOne.
        foreach (var type in Enum.GetValues<OptimizationProfileType>())
        {
            var items = service.GenerateProfile(manager, Snapshot, hw, type).Items;
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.Contains(i.TweakObject, all));
        }
    }

    [Fact]
    public async Task OptimizedProfileOverTheCatalogueHasTheSameItemsAsGenerateProfile()
    {
        var hw = Desktop();
        var manager = new TweakManager(new FakeRegistry(), new FakeCommands(), hw);

        var generated = new UltraProTweaksService().GenerateProfile(manager, Snapshot, hw, OptimizationProfileType.PeterbotZeroDelay);
        var optimized = await UltraProProfile.GetOptimizedProfileAsync(hw, OptimizationProfileType.PeterbotZeroDelay);

        Assert.NotNull(optimized);
        // The sequence comparison checks both the names and their order.
        Assert.Equal(generated.Items.Select(i => i.Name), optimized.Items.Select(i => i.Name));
    }

    [Fact]
    public async Task ApplyTakesARestorePointThenAppliesEachSupportedItem()
    {
        var registry = new FakeRegistry();
        var commands = new FakeCommands();
        var manager = new TweakManager(registry, commands, Desktop());
        var progress = new RecordingProgress();
        var profile = HandMadeProfile();

        // HandMadeProfile has four items: A and B are commands, C is a registry definition, and D
        // is unsupported.
        var result = await new UltraProTweaksService().ApplyProfileAsync(profile, manager, new SystemRestoreService(commands), progress, CancellationToken.None);

        // The first command run is the PowerShell restore point, so it comes before any tweak.
        Assert.Equal("powershell.exe", commands.Calls[0].File);
        Assert.Contains("Checkpoint-Computer", commands.Calls[0].Args);
        // Unsupported D is left out of both the count and the total. The reports are 1-based: 1/3,
        // 2/3 and 3/3.
        Assert.Equal(new[] { (1, 3, "Tweak A"), (2, 3, "Tweak B fails"), (3, 3, "Definition C") }, progress.Reports);
        Assert.Contains(commands.Calls, c => c.Args.Contains("apply-a"));
        Assert.DoesNotContain(commands.Calls, c => c.Args.Contains("apply-d"));
        // Definition C is written under the HKCU hive with the "HKCU\" prefix stripped from its
        // path.
        Assert.Equal(1, registry.Values[(RegistryHive.CurrentUser, @"Software\PlanetTest", "C")]);
        // B fails (its command contains "fail"), so the run is not a success. Two items applied,
        // one error prefixed with B's name, and C's RequiresRestart flag carries through.
        Assert.False(result.Success);
        Assert.Equal(2, result.AppliedCount);
        Assert.Single(result.Errors);
        Assert.StartsWith("Tweak B fails:", result.Errors[0]);
        Assert.True(result.RequiresRestart);
    }

    [Fact]
    public async Task ApplyGoesOnWithoutARestorePointAndOnlyAppliedItemsAskForARestart()
    {
        // The restore point now throws instead of returning a failed exit code.
        var commands = new FakeCommands { FailRestorePoint = true };
        var manager = new TweakManager(new FakeRegistry(), commands, Desktop());
        var profile = new UltraProProfile("Test Pack", "", "", "", OptimizationProfileType.MaxFps, new[]
        {
            Item(new Tweak("Restart Tweak fails", "", "CPU", "Low", true, "fail-r", "undo-r", @"HKLM\SOFTWARE\PlanetTest", true, HardwareRequirement.Any)),
            Item(new Tweak("Tweak A", "", "CPU", "Low", true, "apply-a", "undo-a", @"HKLM\SOFTWARE\PlanetTest", false, HardwareRequirement.Any))
        });

        var result = await new UltraProTweaksService().ApplyProfileAsync(profile, manager, new SystemRestoreService(commands), new RecordingProgress(), CancellationToken.None);

        // Apply goes on after the failed restore point. Only Tweak A applies, and the failed
        // restart tweak does not set RequiresRestart.
        Assert.Equal(1, result.AppliedCount);
        Assert.False(result.RequiresRestart);
    }

    [Fact]
    public async Task RevertRunsEachUndoAndRestoresEachDefinition()
    {
        var registry = new FakeRegistry();
        var commands = new FakeCommands();
        var manager = new TweakManager(registry, commands, Desktop());
        // C starts at its applied value 1, so the revert has something to change back to the stock
        // value 0.
        registry.Values[(RegistryHive.CurrentUser, @"Software\PlanetTest", "C")] = 1;

        var result = await new UltraProTweaksService().RevertProfileAsync(HandMadeProfile(), manager, new RecordingProgress(), CancellationToken.None);

        Assert.Contains(commands.Calls, c => c.Args.Contains("undo-a"));
        Assert.Contains(commands.Calls, c => c.Args.Contains("undo-b"));
        Assert.DoesNotContain(commands.Calls, c => c.Args.Contains("undo-d"));
        Assert.Equal(0, registry.Values[(RegistryHive.CurrentUser, @"Software\PlanetTest", "C")]);
        // A and B undo, and C returns to its stock value: three reverted items. "undo-b" has no
        // "fail" in it, so it succeeds, and D is skipped.
        Assert.Equal(3, result.AppliedCount);
    }

    [Fact]
    public async Task RevertLeavesTheMaintenanceItemOfAPackAlone()
    {
        var hw = Desktop();
        var commands = new FakeCommands();
        var manager = new TweakManager(new FakeRegistry(), commands, hw);
        var snappy = new UltraProTweaksService().GenerateProfile(manager, Snapshot, hw, OptimizationProfileType.SnappyWindows);
        // The SnappyWindows pack includes a TRIM item, which the revert must not run.
        Assert.Contains(snappy.Items, i => i.Name.Contains("TRIM"));

        var result = await new UltraProTweaksService().RevertProfileAsync(snappy, manager, new RecordingProgress(), CancellationToken.None);

        Assert.True(result.Success, result.Message);
        // The revert still counts as a success while running no command containing "defrag".
        Assert.DoesNotContain(commands.Calls, c => c.Args.Contains("defrag"));
    }

    [Fact]
    public void DiagnosticScoreCountsTheLiveAppliedTweaks()
    {
        var registry = new FakeRegistry();
        var manager = new TweakManager(registry, new FakeCommands(), Desktop());
        // Only checks that no other entry reads, so each value written turns exactly one entry on.
        var checks = manager.Tweaks.Where(t => t.RegistryValueName != null).Select(t => (t.RegistryPath, Name: t.RegistryValueName!, t.AppliedValue))
            .Concat(manager.Definitions.Where(d => d.RegistryValueName != null).Select(d => (d.RegistryPath, Name: d.RegistryValueName!, d.AppliedValue)))
            .GroupBy(c => (c.RegistryPath.ToUpperInvariant(), c.Name.ToUpperInvariant()))
            .Where(g => g.Count() == 1 && g.First().AppliedValue != null)
            .Select(g => g.First())
            .Take(10)
            .ToList();
        // The catalogue must offer at least ten such entries for the expected score to hold.
        Assert.Equal(10, checks.Count);
        foreach (var check in checks)
        {
            // Paths without an HKCU\ prefix are treated as HKLM.
            var hive = check.RegistryPath.StartsWith(@"HKCU\", StringComparison.OrdinalIgnoreCase) ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
            // Both "HKCU\" and "HKLM\" are five characters, so [5..] leaves the key path the
            // manager reads.
            registry.Values[(hive, check.RegistryPath[5..], check.Name)] = check.AppliedValue;
        }

        int live = manager.CountLiveAppliedTweaks();
        var score = LatencyScoreEngine.CalculateScore(live, 158, 0.5, 40);

        Assert.Equal(10, live);
        // With live = 10, the expected value is 20 + round(10 * 25.0 / 158) + 10 = 20 +
        // round(1.58) + 10 = 32.
        Assert.Equal(20 + (int)Math.Round(10 * 25.0 / 158) + 10, score.TotalScore);
    }

    [Fact]
    public async Task OffWindowsTheTimerMemoryAndHardwareReadsFallBackWithoutThrowing()
    {
        var timer = TimerResolutionService.Instance;
        timer.Lock05ms();
        // Off Windows, locking the timer has no effect, and the resolution reads as 15.625 ms.
        Assert.False(timer.IsLocked05ms);
        Assert.Equal(15.625, timer.CurrentResolutionMs);
        timer.RestoreStock();

        // The memory purge frees nothing off Windows and returns instead of throwing.
        Assert.Equal(0, (await MemoryOptimizerService.PurgeMemoryAsync()).BytesFreed);

        // Hardware detection still reports a positive RAM total.
        Assert.True(HardwareProfile.Detect().TotalRamGb > 0);
    }

    [Fact]
    public void PerformanceScoreStaysInRangeAndRanksABigDesktopAboveASmallLaptop()
    {
        var bigDesktop = new HardwareProfile { TotalRamGb = 32 };
        var smallLaptop = new HardwareProfile { TotalRamGb = 8, IsLaptop = true };
        var maxed = new HardwareProfile { TotalRamGb = 64, IsNvidiaGpu = true, IsWindows11 = true };

        // Both extremes, a small laptop and a maxed profile, must stay between 0 and 100.
        Assert.InRange(smallLaptop.CalculatePerformanceScore(), 0, 100);
        Assert.InRange(maxed.CalculatePerformanceScore(), 0, 100);
        // The comparison is >=, so a tie between the two profiles also passes.
        Assert.True(bigDesktop.CalculatePerformanceScore() >= smallLaptop.CalculatePerformanceScore());
    }

    /// <summary>
    /// Two commands (B fails), a registry definition that needs a restart, and an unsupported
    /// item that must be left alone.
    /// </summary>
    private static UltraProProfile HandMadeProfile() => new("Test Pack", "", "", "", OptimizationProfileType.MaxFps, new[]
    {
        Item(new Tweak("Tweak A", "", "CPU", "Low", true, "apply-a", "undo-a", @"HKLM\SOFTWARE\PlanetTest", false, HardwareRequirement.Any)),
        Item(new Tweak("Tweak B fails", "", "CPU", "Low", true, "fail-b", "undo-b", @"HKLM\SOFTWARE\PlanetTest", false, HardwareRequirement.Any)),
        Item(new TweakDefinition
        {
            Name = "Definition C", Category = "CPU", IsSupported = true, RequiresRestart = true,
            RegistryPath = @"HKCU\Software\PlanetTest", RegistryValueName = "C", AppliedValue = 1, StockValue = 0
        }),
        Item(new Tweak("Tweak D", "", "CPU", "Low", true, "apply-d", "undo-d", @"HKLM\SOFTWARE\PlanetTest", false, HardwareRequirement.Desktop)) with { IsSupported = false }
    });

    /// <summary>
    /// Wraps a Tweak or a TweakDefinition in an UltraProItem, copying its name, category,
    /// description, risk and support flag. Any other object throws.
    /// </summary>
    private static UltraProItem Item(object entry) => entry switch
    {
        Tweak t => new UltraProItem(t.Title, t.Category, t.Description, t.Risk, t, t.IsSupported),
        TweakDefinition d => new UltraProItem(d.Name, d.Category, d.Description, d.Risk, d, d.IsSupported),
        _ => throw new ArgumentException(nameof(entry))
    };

    /// <summary>
    /// Stores each report the moment Report is called. Progress&lt;T&gt; would post reports through
    /// a synchronization context, so their order and timing at the asserts would not be fixed.
    /// </summary>
    private sealed class RecordingProgress : IProgress<(int idx, int total, string task)>
    {
        public List<(int, int, string)> Reports { get; } = new();
        public void Report((int idx, int total, string task) value) => Reports.Add(value);
    }

    /// <summary>Records every command; a command containing "fail" exits with 1.</summary>
    private sealed class FakeCommands : ICommandExecutor
    {
        /// <summary>
        /// Each command is recorded as its file name and arguments; the lock keeps the list intact
        /// under concurrent calls.
        /// </summary>
        public List<(string File, string Args)> Calls { get; } = new();
        public bool FailRestorePoint { get; init; }

        public Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default)
        {
            lock (Calls) Calls.Add((fileName, arguments));
            // Throws rather than returning a failed exit code, so Apply must cope with an
            // exception from the restore point.
            if (FailRestorePoint && arguments.Contains("Checkpoint-Computer")) throw new InvalidOperationException("System Protection is off");
            // Any arguments containing "fail" give exit code 1, which is how "fail-b" and "fail-r"
            // fail while "undo-b" succeeds.
            return Task.FromResult(arguments.Contains("fail") ? new CommandResult(1, "", "failed") : new CommandResult(0, "", ""));
        }
    }

    /// <summary>An in-memory registry keyed by hive, key path and value name.</summary>
    private sealed class FakeRegistry : IRegistryStore
    {
        /// <summary>
        /// KeyComparer makes the key path and value name match ignoring case, like the real
        /// registry.
        /// </summary>
        public Dictionary<(RegistryHive, string, string), object?> Values { get; } = new(new KeyComparer());

        public object? ReadCurrentUser(string path, string name) => Read(RegistryHive.CurrentUser, path, name);
        public void WriteCurrentUser(string path, string name, object? value, RegistryValueKind kind) => Write(RegistryHive.CurrentUser, path, name, value, kind);
        /// <summary>
        /// A value never written reads as null.
        /// </summary>
        public object? Read(RegistryHive hive, string path, string name) { lock (Values) return Values.GetValueOrDefault((hive, path, name)); }
        public void Write(RegistryHive hive, string path, string name, object? value, RegistryValueKind kind) { lock (Values) Values[(hive, path, name)] = value; }

        private sealed class KeyComparer : IEqualityComparer<(RegistryHive, string, string)>
        {
            public bool Equals((RegistryHive, string, string) x, (RegistryHive, string, string) y) =>
                x.Item1 == y.Item1 && string.Equals(x.Item2, y.Item2, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Item3, y.Item3, StringComparison.OrdinalIgnoreCase);
            /// <summary>
            /// Both strings are upper-cased before hashing, so keys that Equals treats as the same
            /// also hash alike.
            /// </summary>
            public int GetHashCode((RegistryHive, string, string) k) => HashCode.Combine(k.Item1, k.Item2.ToUpperInvariant(), k.Item3.ToUpperInvariant());
        }
    }
}
