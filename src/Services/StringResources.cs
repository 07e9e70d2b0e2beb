namespace planet_tweaks.Services;

/// <summary>
/// User-facing texts of the DNS Optimizer page.
/// </summary>
public static class StringResources
{
    public static string ActiveDnsTracking(string dns) => throw new NotImplementedException();

    public const string DnsAdapterDHCP = "Active DNS: DHCP Automatic";

    // The members below are used only by the inline handlers of MainWindow.17.xaml.cs that
    // issue 10's joins replace.
    public static string BtnPingServers => throw new NotImplementedException();
    public static string BtnRunBenchmark => throw new NotImplementedException();
    public static string IconBroadcast => throw new NotImplementedException();
    public static string IconRadar => throw new NotImplementedException();
    public static string IconShield => throw new NotImplementedException();
    public static string IconCheckmark => throw new NotImplementedException();
    public static string BadgeLive => throw new NotImplementedException();
    public static string BadgeTimeout => throw new NotImplementedException();
    public static string BadgeOffline => throw new NotImplementedException();

    public static string DnsErrorPingBenchmark(string error) => throw new NotImplementedException();

    public static string DnsErrorProfileReset(string error) => throw new NotImplementedException();
}
