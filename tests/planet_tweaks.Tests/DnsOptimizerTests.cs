using System.Net;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

public class DnsOptimizerTests
{
    [Fact]
    public void CatalogHoldsSixUnmeasuredResolvers()
    {
        var catalog = DnsOptimizerService.Instance.GetCatalog();

        Assert.Equal(6, catalog.Count);
        Assert.Equal(6, catalog.Select(s => s.Id).Distinct().Count());
        Assert.All(catalog, s =>
        {
            Assert.True(IPAddress.TryParse(s.PrimaryIp, out _));
            Assert.True(IPAddress.TryParse(s.SecondaryIp, out _));
            Assert.Equal(0, s.PingMs);
            Assert.False(s.IsActive);
            Assert.False(s.IsFastest);
        });
    }

    [Fact]
    public async Task ApplyRefusesAnAddressThatIsNotAnIp()
    {
        var (success, message) = await DnsOptimizerService.ApplyDnsAsync("not-an-ip", "1.1.1.1", "x");

        Assert.False(success);
        Assert.EndsWith("invalid server address.", message);
    }

    [Fact]
    public async Task WithoutPowershellTheAdapterCallsFailAndDnsReadsAsDhcp()
    {
        // On Windows these calls would really change the machine's adapters.
        if (OperatingSystem.IsWindows()) return;

        Assert.False((await DnsOptimizerService.ApplyDnsAsync("1.1.1.1", "1.0.0.1", "Cloudflare")).Success);
        Assert.False((await DnsOptimizerService.RestoreDhcpDnsAsync()).Success);
        Assert.False((await DnsOptimizerService.FlushDnsCacheAsync()).Success);
        Assert.Equal("Automatic (DHCP Default)", await DnsOptimizerService.GetActiveDnsAsync());
    }
}
