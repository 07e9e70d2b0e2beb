namespace planet_tweaks.Services;

/// <summary>
/// A public DNS resolver with its measured ping and whether an adapter uses it now.
/// </summary>
public sealed record DnsServerEntry(string Id, string Name, string Provider, string Description, string PrimaryIp, string SecondaryIp, string Category)
{
    // 0 means not measured yet, -1 that the server did not answer.
    public long PingMs { get; init; }
    public bool IsActive { get; init; }
    public bool IsFastest { get; init; }
}
