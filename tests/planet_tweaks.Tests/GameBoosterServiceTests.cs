using System.Diagnostics;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// Runs two copies of /bin/sleep under a unique name, so the booster has real processes to list
/// and end.
/// </summary>
public sealed class GameBoosterServiceTests : IDisposable
{
    private readonly string name = "ptb" + Guid.NewGuid().ToString("N")[..10];
    private readonly string folder = Path.Combine(Path.GetTempPath(), "planet_tweaks_booster_" + Guid.NewGuid().ToString("N"));
    private readonly List<Process> sleepers = new();
    private readonly GameBoosterService service = new() { IsEnabled = true };

    public GameBoosterServiceTests()
    {
        Directory.CreateDirectory(folder);
        string exe = Path.Combine(folder, name);
        File.Copy("/bin/sleep", exe);
        for (int i = 0; i < 2; i++) sleepers.Add(Process.Start(exe, "60"));
        // The name is read from /proc, so wait until both copies show under it.
        for (int i = 0; i < 50 && Process.GetProcessesByName(name).Length < 2; i++) Thread.Sleep(20);
    }

    public void Dispose()
    {
        foreach (var p in sleepers)
        {
            if (!p.HasExited) p.Kill();
            p.Dispose();
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void InventoryGroupsByNameAndProtectsItself()
    {
        var list = service.GetLiveTaskProcessInventory(new List<string>());

        var sleep = Assert.Single(list, p => p.ProcessName == name);
        Assert.Equal(2, sleep.ProcessCount);
        Assert.Equal(sleepers.Select(p => p.Id).Order(), sleep.Pids.Order());
        Assert.True(sleep.IsSelectedToClose);
        var self = Assert.Single(list, p => p.ProcessName == Process.GetCurrentProcess().ProcessName);
        Assert.True(self.IsProtected);
        Assert.False(self.IsSelectedToClose);
        Assert.Equal(list.OrderByDescending(p => p.MemoryBytes).Select(p => p.ProcessName), list.Select(p => p.ProcessName));
    }

    [Fact]
    public void NameExcludedInAnotherCaseIsNotSelected()
    {
        var sleep = service.GetLiveTaskProcessInventory(new List<string> { name.ToUpperInvariant() }).Single(p => p.ProcessName == name);

        Assert.True(sleep.IsUserExcluded);
        Assert.False(sleep.IsSelectedToClose);
    }

    [Fact]
    public async Task BoostEndsTheTickedTasks()
    {
        var result = await service.BoostAsync(new List<string> { name }, new List<string>());

        Assert.Equal(1, result.TerminatedCount);
        Assert.Equal(new[] { name }, result.TerminatedProcesses);
        Assert.All(sleepers, p => Assert.True(p.WaitForExit(3000)));
    }

    [Fact]
    public async Task BoostSkipsExcludedNamesAndKillsNothingWhenDisabled()
    {
        var excluded = await service.BoostAsync(new List<string> { name }, new List<string> { name.ToUpperInvariant() });
        service.IsEnabled = false;
        var disabled = await service.BoostAsync(new List<string> { name }, new List<string>());

        Assert.Equal(0, excluded.TerminatedCount);
        Assert.Equal(new[] { name }, excluded.KeptProcesses);
        Assert.Equal(0, disabled.TerminatedCount);
        Assert.All(sleepers, p => Assert.False(p.HasExited));
    }

    [Fact]
    public void EndTaskByNameEndsEveryInstance()
    {
        var (success, count, bytes) = service.EndTaskByName(name);

        Assert.True(success);
        Assert.Equal(2, count);
        Assert.True(bytes > 0);
        Assert.Equal((false, 0, 0L), service.EndTaskByName(name + "x"));
    }
}
