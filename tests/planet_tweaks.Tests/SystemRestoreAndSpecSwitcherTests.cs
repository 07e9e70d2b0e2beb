using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

public class SystemRestoreServiceTests
{
    private sealed class ScriptedExecutor : ICommandExecutor
    {
        public List<(string File, string Args)> Runs { get; } = new();
        public CommandResult Result { get; init; } = new(0, string.Empty, string.Empty);

        public Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default)
        {
            Runs.Add((fileName, arguments));
            return Task.FromResult(Result);
        }
    }

    [Fact]
    public async Task CreateSanitizesTheNameIntoCheckpointComputer()
    {
        var exec = new ScriptedExecutor();
        var service = new SystemRestoreService(exec);

        await service.CreateRestorePointAsync("Bob's \"best\" `set` \u2018up\u2019");
        await service.CreateRestorePointAsync(new string('x', 80));
        await service.CreateRestorePointAsync("   ");
        await service.CreateRestorePointAsync("'\"`");

        Assert.All(exec.Runs, r => Assert.Equal("powershell.exe", r.File));
        Assert.Contains("\"Checkpoint-Computer -Description 'Bobs best set up' -RestorePointType 'MODIFY_SETTINGS'\"", exec.Runs[0].Args);
        Assert.Contains($"-Description '{new string('x', 60)}' ", exec.Runs[1].Args);
        Assert.Contains("-Description 'Planet Tweaks Backup' ", exec.Runs[2].Args);
        Assert.Contains("-Description 'Planet Tweaks Backup' ", exec.Runs[3].Args);
    }

    [Fact]
    public async Task ListParsesAnArrayNewestFirst()
    {
        var json = "[{\"SequenceNumber\":3,\"Description\":\"Windows Update\",\"CreationTime\":\"20240115093000.000000-000\"}," +
                   "{\"SequenceNumber\":7,\"Description\":\"my PLANET setup\",\"CreationTime\":\"20240201120510.000000-000\"}]";
        var service = new SystemRestoreService(new ScriptedExecutor { Result = new(0, json, string.Empty) });

        var points = await service.GetRestorePointsAsync();

        Assert.Equal(new[] { 7, 3 }, points.Select(p => p.SequenceNumber));
        Assert.Equal("2024-02-01 12:05:10", points[0].DisplayDate);
        Assert.Equal("2024-01-15 09:30:00", points[1].DisplayDate);
        Assert.True(points[0].IsPlanetTweaks);
        Assert.False(points[1].IsPlanetTweaks);
    }

    [Fact]
    public async Task ListTakesASingleObjectAndGivesNothingOnFailureOrBadJson()
    {
        var single = "{\"SequenceNumber\":12,\"Description\":\"Planet Tweaks Backup\",\"CreationTime\":\"20240301080000.000000-000\"}";
        var one = await new SystemRestoreService(new ScriptedExecutor { Result = new(0, single, string.Empty) }).GetRestorePointsAsync();
        var failed = await new SystemRestoreService(new ScriptedExecutor { Result = new(1, single, "Access denied") }).GetRestorePointsAsync();
        var malformed = await new SystemRestoreService(new ScriptedExecutor { Result = new(0, "[{\"Seq", string.Empty) }).GetRestorePointsAsync();

        var point = Assert.Single(one);
        Assert.Equal(new RestorePointInfo(12, "Planet Tweaks Backup", "20240301080000.000000-000", "2024-03-01 08:00:00", true), point);
        Assert.Empty(failed);
        Assert.Empty(malformed);
    }

    [Fact]
    public async Task RollbackAndRecoveryRebootRunTheirCommands()
    {
        var exec = new ScriptedExecutor();
        var service = new SystemRestoreService(exec);

        await service.RestoreToPointAsync(42);
        await service.RebootToAdvancedRecoveryAsync();

        Assert.Equal("powershell.exe", exec.Runs[0].File);
        Assert.Contains("\"Restore-Computer -RestorePoint 42 -Confirm:$false\"", exec.Runs[0].Args);
        Assert.Equal(("shutdown.exe", "/r /o /t 0"), exec.Runs[1]);
    }
}

public class SpecSwitcherServiceTests
{
    private const string Cpu = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
    private const string Gpu = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000";
    private const string SysInfo = @"SYSTEM\CurrentControlSet\Control\SystemInformation";

    /// <summary>
    /// An HKLM store that logs every read and write in order.
    /// </summary>
    private sealed class RecordingRegistry : IRegistryStore
    {
        public Dictionary<(string Path, string Name), object?> Values { get; } = new();
        public List<string> Log { get; } = new();

        public object? ReadCurrentUser(string path, string name) => throw new InvalidOperationException("HKCU is not used");
        public void WriteCurrentUser(string path, string name, object? value, RegistryValueKind kind) => throw new InvalidOperationException("HKCU is not used");

        public object? Read(RegistryHive hive, string path, string name)
        {
            Assert.Equal(RegistryHive.LocalMachine, hive);
            Log.Add("read " + name);
            return Values.GetValueOrDefault((path, name));
        }

        public void Write(RegistryHive hive, string path, string name, object? value, RegistryValueKind kind)
        {
            Assert.Equal(RegistryHive.LocalMachine, hive);
            Log.Add($"write {name}={value}");
            Values[(path, name)] = value;
        }
    }

    private static RecordingRegistry StockMachine()
    {
        var reg = new RecordingRegistry();
        reg.Values[(Cpu, "ProcessorNameString")] = "Intel Core i5-8400";
        reg.Values[(Cpu, "~MHz")] = 2808;
        reg.Values[(Gpu, "DriverDesc")] = "Intel UHD Graphics 630";
        reg.Values[(SysInfo, "SystemManufacturer")] = "Dell Inc.";
        reg.Values[(SysInfo, "SystemProductName")] = "OptiPlex 3060";
        return reg;
    }

    [Fact]
    public void ApplyCapturesOriginalsOnceAndRestoreWritesThemBack()
    {
        var reg = StockMachine();
        var service = new SpecSwitcherService(reg);
        var s = new AppSettings { SpoofedCpuName = "AMD Ryzen 9 7950X3D", SpoofedGpuName = "NVIDIA GeForce RTX 4090" };

        service.Apply(s);

        var firstWrite = reg.Log.FindIndex(l => l.StartsWith("write"));
        Assert.True(firstWrite > 0);
        Assert.DoesNotContain(reg.Log.Skip(firstWrite), l => l.StartsWith("read"));
        Assert.Equal(new[] { "write ProcessorNameString=AMD Ryzen 9 7950X3D", "write DriverDesc=NVIDIA GeForce RTX 4090" }, reg.Log.Skip(firstWrite));
        Assert.True(s.SpecSpoofEnabled);
        Assert.Equal(("Intel Core i5-8400", 2808, "Intel UHD Graphics 630", "Dell Inc.", "OptiPlex 3060"),
            (s.OriginalCpuName, s.OriginalCpuMhz, s.OriginalGpuName, s.OriginalManufacturer, s.OriginalModel));

        // The live values are spoofed now; a second apply must not take them as originals.
        s.SpoofedCpuMhz = 5700;
        service.Apply(s);
        Assert.Equal("Intel Core i5-8400", s.OriginalCpuName);
        Assert.Equal("Intel UHD Graphics 630", s.OriginalGpuName);
        Assert.Equal(5700, reg.Values[(Cpu, "~MHz")]);

        service.Restore(s);
        Assert.False(s.SpecSpoofEnabled);
        Assert.Equal(new SpecValues("Intel Core i5-8400", 2808, "Intel UHD Graphics 630", "Dell Inc.", "OptiPlex 3060"), service.ReadLive());
    }

    [Fact]
    public void ReapplyOnStartupWritesOnlyWithBothFlagsOn()
    {
        foreach (var (enabled, auto) in new[] { (false, false), (true, false), (false, true) })
        {
            var reg = StockMachine();
            new SpecSwitcherService(reg).ReapplyOnStartup(new AppSettings { SpecSpoofEnabled = enabled, AutoReapplySpecsOnStartup = auto, SpoofedCpuName = "Fake CPU" });
            Assert.DoesNotContain(reg.Log, l => l.StartsWith("write"));
        }

        var on = StockMachine();
        new SpecSwitcherService(on).ReapplyOnStartup(new AppSettings { SpecSpoofEnabled = true, AutoReapplySpecsOnStartup = true, SpoofedCpuName = "Fake CPU" });
        Assert.Equal("Fake CPU", on.Values[(Cpu, "ProcessorNameString")]);
    }
}

[Collection("AppData")]
public class SpecSettingsPersistenceTests
{
    [Fact]
    public async Task SpoofSettingsSurviveSaveAndLoad()
    {
        var s = new AppSettings
        {
            SpecSpoofEnabled = true, AutoReapplySpecsOnStartup = true, SpoofedCpuName = "Fake CPU", SpoofedCpuMhz = 5000,
            SpoofedGpuName = "Fake GPU", SpoofedManufacturer = "Maker", SpoofedModel = "Model X",
            OriginalCpuName = "Real CPU", OriginalCpuMhz = 3000, OriginalGpuName = "Real GPU", OriginalManufacturer = "Dell", OriginalModel = "Box"
        };
        await s.SaveAsync();

        var l = AppSettings.LoadSync();

        Assert.Equal((true, true, "Fake CPU", 5000, "Fake GPU", "Maker", "Model X"),
            (l.SpecSpoofEnabled, l.AutoReapplySpecsOnStartup, l.SpoofedCpuName, l.SpoofedCpuMhz, l.SpoofedGpuName, l.SpoofedManufacturer, l.SpoofedModel));
        Assert.Equal(("Real CPU", 3000, "Real GPU", "Dell", "Box"),
            (l.OriginalCpuName, l.OriginalCpuMhz, l.OriginalGpuName, l.OriginalManufacturer, l.OriginalModel));
    }
}
