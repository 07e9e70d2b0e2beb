using System.IO;
using System.Security;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Saves a WPA2 Wi-Fi profile and connects to it through netsh.
/// </summary>
public sealed class WiFiService
{
    private static readonly Lazy<WiFiService> lazy = new(() => new WiFiService(new CommandExecutor()));
    public static WiFiService Instance => lazy.Value;

    private readonly ICommandExecutor commandExecutor;

    public WiFiService(ICommandExecutor commandExecutor)
    {
        this.commandExecutor = commandExecutor;
    }

    /// <summary>
    /// Adds the network as a WLAN profile of the current user and connects to it. The profile
    /// file holds the key in plain text, so it is deleted as soon as netsh has read it. False when
    /// netsh could not connect, as when the network is absent.
    /// </summary>
    public bool ConnectAndSaveProfile(string ssid, string key)
    {
        var profilePath = Path.Combine(Path.GetTempPath(), $"planet_wifi_{Guid.NewGuid():N}.xml");
        try
        {
            File.WriteAllText(profilePath, BuildProfileXml(ssid, key));
            commandExecutor.RunAsync("netsh", $"wlan add profile filename=\"{profilePath}\" user=current").GetAwaiter().GetResult();
            return commandExecutor.RunAsync("netsh", $"wlan connect name=\"{ssid}\"").GetAwaiter().GetResult().Success;
        }
        finally
        {
            File.Delete(profilePath);
        }
    }

    /// <summary>
    /// WLAN profile XML for a WPA2-Personal (AES) network, with the SSID and key XML-escaped.
    /// </summary>
    public static string BuildProfileXml(string ssid, string key)
    {
        var name = SecurityElement.Escape(ssid);
        var keyMaterial = SecurityElement.Escape(key);
        return $"""
            <?xml version="1.0"?>
            <WLANProfile xmlns="http://www.microsoft.com/networking/WLAN/profile/v1">
                <name>{name}</name>
                <SSIDConfig>
                    <SSID>
                        <name>{name}</name>
                    </SSID>
                </SSIDConfig>
                <connectionType>ESS</connectionType>
                <connectionMode>auto</connectionMode>
                <MSM>
                    <security>
                        <authEncryption>
                            <authentication>WPA2PSK</authentication>
                            <encryption>AES</encryption>
                            <useOneX>false</useOneX>
                        </authEncryption>
                        <sharedKey>
                            <keyType>passPhrase</keyType>
                            <protected>false</protected>
                            <keyMaterial>{keyMaterial}</keyMaterial>
                        </sharedKey>
                    </security>
                </MSM>
            </WLANProfile>
            """;
    }
}
