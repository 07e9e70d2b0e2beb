using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's browser buffer (TCP auto-tuning) level.
/// </summary>
public sealed class PerformanceTurboService
{
    private static readonly Lazy<PerformanceTurboService> lazy = new(() => new PerformanceTurboService(new CommandExecutor()));
    public static PerformanceTurboService Instance => lazy.Value;

    private readonly ICommandExecutor commandExecutor;

    public PerformanceTurboService(ICommandExecutor commandExecutor)
    {
        this.commandExecutor = commandExecutor;
    }

    /// <summary>
    /// "max" sets TCP receive-window auto-tuning to normal, as the God Mode boost does; any other
    /// level runs nothing and returns false.
    /// </summary>
    public async Task<bool> ApplyBrowserTurboAsync(string level)
    {
        if (level != "max") return false;

        await commandExecutor.RunAsync("netsh", "int tcp set global autotuninglevel=normal");
        return true;
    }
}
