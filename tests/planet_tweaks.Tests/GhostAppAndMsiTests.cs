using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

internal sealed class PathKeyedRegistry : IRegistryStore
{
    public Dictionary<(string Path, string Name), object?> Values { get; } = new();
    public bool Throw { get; init; }

    public object? ReadCurrentUser(string path, string name) => Read(RegistryHive.CurrentUser, path, name);
    public void WriteCurrentUser(string path, string name, object? value, RegistryValueKind kind) => Write(RegistryHive.CurrentUser, path, name, value, kind);
    public object? Read(RegistryHive hive, string path, string name) => Values.GetValueOrDefault((path, name));

    public void Write(RegistryHive hive, string path, string name, object? value, RegistryValueKind kind)
    {
        if (Throw) throw new UnauthorizedAccessException("denied");
        Values[(path, name)] = value;
    }
}

internal sealed class RecordingExecutor : ICommandExecutor
{
    public List<string> Commands { get; } = new();
    public int ExitCode { get; init; }

    public Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default)
    {
        Commands.Add($"{fileName} {arguments}");
        return Task.FromResult(new CommandResult(ExitCode, "sc output", string.Empty));
    }
}

/// <summary>
/// GhostAppService and ServicePatcherService hold their store and executor in static properties,
/// so their tests share this one class and run one after another.
/// </summary>
public sealed class GhostAppServiceTests
{
    private const string Services = @"SYSTEM\CurrentControlSet\Services\";
    private readonly PathKeyedRegistry registry = new();
    private readonly RecordingExecutor executor = new();

    public GhostAppServiceTests()
    {
        // AnyDesk boots with Windows, TeamViewer is demand-only, the rest are not installed.
        registry.Values[(Services + "AnyDesk", "Start")] = 2;
        registry.Values[(Services + "TeamViewer", "Start")] = 3;
        GhostAppService.Store = registry;
        ServicePatcherService.Executor = executor;
    }

    [Fact]
    public async Task ScanGivesEachOfTheThreeStates()
    {
        var results = await GhostAppService.ScanGhostAppsAsync();

        Assert.Equal(GhostAppState.RunningGhost, results.Single(r => r.Definition.Name == "AnyDesk").State);
        var teamViewer = results.Single(r => r.Definition.Name == "TeamViewer");
        Assert.Equal(GhostAppState.OptimizedDemand, teamViewer.State);
        Assert.Equal(new[] { "TeamViewer" }, teamViewer.DetectedServices);
        Assert.Equal(GhostAppState.NotInstalled, results.Single(r => r.Definition.Name == "Logitech G Hub").State);
    }

    [Fact]
    public async Task FreezeAllSetsDemandThenStopsOnlyRunningGhosts()
    {
        int count = await GhostAppService.FreezeAllDetectedAsync();

        Assert.Equal(1, count);
        Assert.Equal(new[] { "sc.exe config \"AnyDesk\" start= demand", "sc.exe stop \"AnyDesk\"" }, executor.Commands);
    }

    [Fact]
    public async Task FreezeAllPassesOverAnAppThatScRefuses()
    {
        // Exit code 5: access denied, as without elevation.
        ServicePatcherService.Executor = new RecordingExecutor { ExitCode = 5 };

        Assert.Equal(0, await GhostAppService.FreezeAllDetectedAsync());
    }

    [Fact]
    public async Task RestoreSetsAutomaticStart()
    {
        await GhostAppService.RestoreAppAsync(GhostAppDefinition.All.Single(d => d.Name == "TeamViewer"));

        Assert.Equal(new[] { "sc.exe config \"TeamViewer\" start= auto" }, executor.Commands);
    }

    [Fact]
    public async Task NonZeroExitThrowsExceptAStopOfAStoppedService()
    {
        ServicePatcherService.Executor = new RecordingExecutor { ExitCode = 5 };
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => ServicePatcherService.SetServiceStartTypeAsync("AnyDesk", 3));
        Assert.Contains("sc output", error.Message);

        ServicePatcherService.Executor = new RecordingExecutor { ExitCode = 1062 };
        await ServicePatcherService.StopServiceAsync("AnyDesk");
    }
}

public sealed class MsiInterruptServiceTests
{
    private const string Path = @"SYSTEM\CurrentControlSet\Enum\PCI\VEN_10DE\4&1";
    private const string Msi = Path + @"\Device Parameters\Interrupt Management\MessageSignaledInterruptProperties";
    private const string Affinity = Path + @"\Device Parameters\Interrupt Management\Affinity Policy";
    private static readonly MsiDevice Gpu = new() { Id = @"VEN_10DE\4&1", Name = "GPU", DeviceClass = "Display", RegistryPath = Path };

    [Fact]
    public void SetMsiModeWritesTheInterruptValues()
    {
        var registry = new PathKeyedRegistry();
        var service = new MsiInterruptService(registry);

        Assert.True(service.SetMsiMode(Gpu, true, 3).Success);
        Assert.Equal(1, registry.Values[(Msi, "MSISupported")]);
        Assert.Equal(3, registry.Values[(Affinity, "DevicePriority")]);

        registry.Values.Clear();
        Assert.True(service.SetMsiMode(Gpu, false, 3).Success);
        Assert.Equal(0, registry.Values[(Msi, "MSISupported")]);
        Assert.Single(registry.Values);
    }

    [Fact]
    public void SetMsiModeReturnsFalseWhenTheStoreThrows()
    {
        var (success, message) = new MsiInterruptService(new PathKeyedRegistry { Throw = true }).SetMsiMode(Gpu, true, 3);

        Assert.False(success);
        Assert.Contains("denied", message);
    }
}
