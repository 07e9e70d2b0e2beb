namespace planet_tweaks.Services;

/// <summary>
/// Sets a Windows service's start type and stops it through sc.exe.
/// </summary>
public static class ServicePatcherService
{
    public static Task SetServiceStartTypeAsync(string serviceName, int startType) => throw new NotImplementedException();

    public static Task StopServiceAsync(string serviceName) => throw new NotImplementedException();
}
