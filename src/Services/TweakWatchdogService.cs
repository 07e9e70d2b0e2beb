using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Rewrites the mouse queue and 1:1 mouse values when they drift, on demand and every hour.
/// </summary>
public sealed class TweakWatchdogService
{
    public TweakWatchdogService(IRegistryStore registry, AppSettings settings)
    {
        throw new NotImplementedException();
    }

    public static TweakWatchdogService Instance => throw new NotImplementedException();

    public Task<(int Checked, int Fixed, IReadOnlyList<string> Results)> EnforceWatchdogRulesAsync(bool scheduledRun) => throw new NotImplementedException();

    public void Start() => throw new NotImplementedException();
}
