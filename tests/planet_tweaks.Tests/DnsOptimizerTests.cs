using System.Net;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

// In the AppData collection because one case puts a stand-in powershell.exe on PATH.
[Collection("AppData")]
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

    [Fact]
    public async Task ApplyReportsAnAdapterChangeThatFailed()
    {
        if (OperatingSystem.IsWindows()) return;
        // The stand-in refuses the change as PowerShell does without administrator rights: the
        // error stops the script only when it is not silenced.
        string bin = Path.Combine(Path.GetTempPath(), "planet_tweaks_ps_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "powershell.exe"),
            "#!/bin/sh\ncase \"$*\" in *'-ErrorAction Stop'*) echo 'Set-DnsClientServerAddress : Access is denied.' >&2; exit 1;; esac\nexit 0\n");
        File.SetUnixFileMode(Path.Combine(bin, "powershell.exe"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            var (success, message) = await DnsOptimizerService.ApplyDnsAsync("1.1.1.1", "1.0.0.1", "Cloudflare");

            Assert.False(success);
            Assert.Equal("Failed to configure DNS: Set-DnsClientServerAddress : Access is denied.", message);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }
}
