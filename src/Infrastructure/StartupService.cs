namespace planet_tweaks.Infrastructure;

/// <summary>
/// Registers Planet Tweaks to run at Windows login (HKCU Run value or an elevated scheduled task).
/// </summary>
public static class StartupService
{
    public static bool IsEnabled() => throw new NotImplementedException();

    public static void SetEnabled(bool enabled, bool runAsAdmin) => throw new NotImplementedException();
}
