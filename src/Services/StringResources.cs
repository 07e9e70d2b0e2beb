namespace planet_tweaks.Services;

/// <summary>
/// User-facing texts of the DNS Optimizer page.
/// </summary>
public static class StringResources
{
    public static string ActiveDnsTracking(string dns) => $"Active DNS: {dns}";

    public const string DnsAdapterDHCP = "Active DNS: DHCP Automatic";
}
