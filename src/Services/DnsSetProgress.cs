namespace planet_tweaks.Services;

/// <summary>
/// One progress report of the old DNS benchmark API, used only by the inline handlers that issue 10's joins replace.
/// </summary>
public sealed class DnsSetProgress
{
    public DnsServerEntry? CurrentServer { get; init; }
    public List<DnsServerEntry> PartialResults { get; init; } = new();
    public string Status { get; init; } = string.Empty;
}
