using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for the DNS Optimizer page (issue 10), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private Button benchmarkBtn = null!;
    private Button restoreDhcpBtn = null!;
    private Button flushBtn = null!;
    private TextBlock activeDnsText = null!;
    private StackPanel dnsListContainer = null!;

    private const string fontDnsActive = "Segoe UI";

    private Panel PlanetCardsPanel => throw new NotImplementedException();

    private void BuildDnsProviderRows(List<DnsServerEntry> servers) => throw new NotImplementedException();

    // Used only by the inline handlers of MainWindow.17.xaml.cs that the joins replace.
    private void PasteDnsServersToUI(List<DnsServerEntry> servers) => throw new NotImplementedException();

    private void ExecuteLog(string message) => throw new NotImplementedException();

    private void UpdateDnsServerCardStatus(string ip, string status, Brush statusBrush, string badge) => throw new NotImplementedException();
}
