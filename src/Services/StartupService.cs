using Microsoft.Win32;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's background restart mode (Winlogon RestartApps).
/// </summary>
public sealed class StartupService
{
    private const string WinlogonPath = @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon";

    private static readonly Lazy<StartupService> lazy = new(() => new StartupService(new RegistryStore()));
    public static StartupService Instance => lazy.Value;

    private readonly IRegistryStore registryStore;

    public StartupService(IRegistryStore registryStore)
    {
        this.registryStore = registryStore;
    }

    /// <summary>
    /// "auto" lets Windows reopen the user's restartable apps after sign-in; any other mode
    /// writes nothing and returns false.
    /// </summary>
    public bool ApplySettings(string mode)
    {
        if (mode != "auto") return false;

        registryStore.WriteCurrentUser(WinlogonPath, "RestartApps", 1, RegistryValueKind.DWord);
        return true;
    }
}
