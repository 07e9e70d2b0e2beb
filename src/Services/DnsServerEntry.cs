namespace planet_tweaks.Services;

/// <summary>
/// A public DNS resolver with its measured ping and whether an adapter uses it now.
/// </summary>
public sealed record DnsServerEntry(string Id, string Name, string Provider, string Description, string PrimaryIp, string SecondaryIp, string Category)
{
    public long PingMs { get; init; }
    public bool IsActive { get; init; }
    public bool IsFastest { get; init; }

    // Used only by the inline handlers of MainWindow.17.xaml.cs that issue 10's joins replace.
    public string Ip { get; init; } = string.Empty;
    public double Rtt { get; init; }
}
