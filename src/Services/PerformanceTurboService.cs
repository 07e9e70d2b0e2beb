using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's browser buffer (TCP auto-tuning) level.
/// </summary>
public sealed class PerformanceTurboService
{
    public static PerformanceTurboService Instance => throw new NotImplementedException();

    public PerformanceTurboService(ICommandExecutor commandExecutor)
    {
        throw new NotImplementedException();
    }

    public Task<bool> ApplyBrowserTurboAsync(string level) => throw new NotImplementedException();
}
