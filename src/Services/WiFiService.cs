using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Saves a WPA2 Wi-Fi profile and connects to it through netsh.
/// </summary>
public sealed class WiFiService
{
    public static WiFiService Instance => throw new NotImplementedException();

    public WiFiService(ICommandExecutor commandExecutor)
    {
        throw new NotImplementedException();
    }

    public bool ConnectAndSaveProfile(string ssid, string key) => throw new NotImplementedException();
}
