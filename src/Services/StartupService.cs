using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's background restart mode (Winlogon RestartApps).
/// </summary>
public sealed class StartupService
{
    public static StartupService Instance => throw new NotImplementedException();

    public StartupService(IRegistryStore registryStore)
    {
        throw new NotImplementedException();
    }

    public bool ApplySettings(string mode) => throw new NotImplementedException();
}
