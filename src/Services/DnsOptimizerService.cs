/*
 * Benchmarks a fixed list of public DNS resolvers by ICMP ping and changes the machine's DNS
 * settings through hidden PowerShell processes. BenchmarkDnsServersAsync builds the catalog and
 * reads the current resolver text from the first adapter that is up. It then pings each primary
 * address and returns copies of the entries marked with latency, whether they appear among the
 * active resolvers, and which is fastest. ApplyDnsAsync, RestoreDhcpDnsAsync and
 * FlushDnsCacheAsync each run one PowerShell command and report a success flag and a message
 * instead of throwing. The static methods use no fields, so they can be called without the lazily
 * created instance.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace planet_tweaks.Services
{
    /// <summary>
    /// Servers is sorted by latency with unreachable entries last, FastestServer is null when no
    /// server replied, and ActiveDnsString is the raw text from GetActiveDnsAsync or its DHCP
    /// placeholder.
    /// </summary>
    public sealed record DnsBenchmarkResult(
        List<DnsServerEntry> Servers,
        DnsServerEntry FastestServer,
        string ActiveDnsString,
        DateTime Timestamp
    );

    /// <summary>
    /// Esports & Latency DNS Optimizer Service.
    /// Provides the DNS server catalog, latency benchmarking
    /// and network adapter DNS configuration updates.
    /// </summary>
    public sealed class DnsOptimizerService
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode creates the instance once even under concurrent
        /// first access, but the public constructor still lets other instances be made.
        /// </summary>
        public static DnsOptimizerService Instance => lazy.Value;

        /// <summary>
        /// Returns a curated, professional-grade catalog of top-tier gaming and resolver DNS nodes.
        /// </summary>
        public List<DnsServerEntry> GetCatalog()
        {
            // A new list is built on each call, so the benchmark's with-copies and any changes a
            // caller makes never reach a shared catalog.
            return new List<DnsServerEntry>
            {
                new DnsServerEntry(
                    "cloudflare",
                    "Cloudflare Ultra-Fast Gaming",
                    "Cloudflare Inc.",
                    "Fastest global routing with 1.1.1.1 anycast network. Minimal jitter and lowest packet round-trip time for Fortnite & competitive esports.",
                    "1.1.1.1",
                    "1.0.0.1",
                    "Gaming"
                ),
                new DnsServerEntry(
                    "google",
                    "Google Public DNS",
                    "Google LLC",
                    "Massive worldwide DNS server capacity with rock-solid uptime, DDoS mitigation, and instantaneous domain resolution.",
                    "8.8.8.8",
                    "8.8.4.4",
                    "Gaming"
                ),
                new DnsServerEntry(
                    "quad9",
                    "Quad9 Secure & Threat Blocker",
                    "Quad9 Foundation",
                    "High-performance recursive DNS that automatically blocks phishing, malware domains, and telemetry trackers at the network level.",
                    "9.9.9.9",
                    "149.112.112.112",
                    "Security"
                ),
                new DnsServerEntry(
                    "opendns",
                    "OpenDNS Esports Home",
                    "Cisco Systems",
                    "Cisco-backed anycast DNS with intelligent routing and anti-spoofing cache architecture.",
                    "208.67.222.222",
                    "208.67.220.220",
                    "Gaming"
                ),
                new DnsServerEntry(
                    "nextdns",
                    "NextDNS Ultra-Low Latency",
                    "NextDNS Inc.",
                    "Next-generation modern DNS resolver with edge servers deployed directly inside major IXP gaming exchanges.",
                    "45.90.28.0",
                    "45.90.30.0",
                    "Privacy"
                ),
                new DnsServerEntry(
                    "adguard",
                    "AdGuard DNS (Zero Ads & Trackers)",
                    "AdGuard Software",
                    "Blocks ad networks, tracking beacons, and background telemetry queries before they reach your network card.",
                    "94.140.14.14",
                    "94.140.15.15",
                    "Privacy"
                )
            };
        }

        /// <summary>
        /// Benchmarks all servers one after another to determine the lowest ping/latency.
        /// </summary>
        public async Task<DnsBenchmarkResult> BenchmarkDnsServersAsync(Action<string> statusCallback = null)
        {
            var catalog = GetCatalog();
            var activeDns = await GetActiveDnsAsync();
            var benchmarked = new List<DnsServerEntry>();

            // Servers are pinged one after another, so with six entries that all time out the loop
            // takes about 6 × 3 × 800 ms ≈ 14.4 s, plus the PowerShell start-up above.
            foreach (var server in catalog)
            {
                statusCallback?.Invoke($"Pinging {server.Name} ({server.PrimaryIp})...");
                // -1 means no reply arrived, which keeps the entry out of the fastest search and
                // sends it to the end of the sort.
                long ping = await MeasurePingLatencyAsync(server.PrimaryIp);
                bool active = activeDns.Contains(server.PrimaryIp, StringComparison.OrdinalIgnoreCase);

                // The with-expression copies the record, so the catalog entries themselves keep
                // their default ping and flags.
                benchmarked.Add(server with
                {
                    PingMs = ping,
                    IsActive = active
                });
            }

            // Find lowest positive ping
            long lowestPing = benchmarked.Where(s => s.PingMs > 0).Select(s => s.PingMs).DefaultIfEmpty(-1).Min();
            DnsServerEntry fastest = null;

            // DefaultIfEmpty(-1) makes Min return -1 instead of throwing when every server failed,
            // so this branch is skipped and fastest stays null.
            if (lowestPing > 0)
            {
                // On a tie the first entry in catalog order becomes FastestServer, while the next
                // step flags every tied entry; for example two servers at 12 ms both get
                // IsFastest.
                fastest = benchmarked.FirstOrDefault(s => s.PingMs == lowestPing);
                benchmarked = benchmarked.Select(s =>
                {
                    return s with { IsFastest = s.PingMs == lowestPing };
                }).ToList();
            }

            // Unreachable entries get the sort key 9999, so pings of 20, -1 and 15 come out as 15,
            // 20, -1; OrderBy is stable, so equal keys keep catalog order.
            return new DnsBenchmarkResult(
                Servers: benchmarked.OrderBy(s => s.PingMs > 0 ? s.PingMs : 9999).ToList(),
                FastestServer: fastest,
                ActiveDnsString: activeDns,
                Timestamp: DateTime.Now
            );
        }

        /// <summary>
        /// Returns the integer mean of the successful replies out of three attempts, or -1 when
        /// none succeed; one Ping object is reused because the sends are awaited in turn.
        /// </summary>
        private static async Task<long> MeasurePingLatencyAsync(string ipAddress)
        {
            try
            {
                using var ping = new Ping();
                const int timeoutMs = 800;
                long totalMs = 0;
                int successfulPings = 0;

                // Average the round-trip time over 3 pings
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        var reply = await ping.SendPingAsync(ipAddress, timeoutMs);
                        if (reply.Status == IPStatus.Success)
                        {
                            totalMs += reply.RoundtripTime;
                            successfulPings++;
                        }
                    }
                    catch { /* Ignore packet timeout */ }
                }

                // Integer division truncates, so replies of 10 ms and 11 ms with one timeout give
                // 21 / 2 = 10.
                return successfulPings > 0 ? totalMs / successfulPings : -1L;
            }
            catch
            {
                // Catches failures outside the loop, such as creating the Ping object, so the
                // benchmark never sees an exception from a single server.
                return -1L;
            }
        }

        /// <summary>
        /// Applies DNS settings to all active network adapters via PowerShell.
        /// </summary>
        public static async Task<(bool Success, string Message)> ApplyDnsAsync(string primaryIp, string secondaryIp, string serverName)
        {
            try
            {
                // Both addresses must parse; the script then embeds the parsed IPAddress text
                // rather than the caller's strings, so an empty secondary address fails here
                // before PowerShell starts.
                if (!IPAddress.TryParse(primaryIp, out var primaryAddress) || !IPAddress.TryParse(secondaryIp, out var secondaryAddress))
                {
                    return (false, "Failed to configure DNS: invalid server address.");
                }

                // PowerShell with execution policy bypass sets the DNS client addresses on all adapters that are up
                string psScript = $"Get-NetAdapter | Where-Object {{ $_.Status -eq 'Up' }} | ForEach-Object {{ " +
                                  $"  Set-DnsClientServerAddress -InterfaceAlias $_.Name -ServerAddresses ('{primaryAddress}','{secondaryAddress}') -ErrorAction Stop " +
                                  $"\n}}; " +
                                  $"Clear-DnsClientCache; ipconfig /flushdns; exit 0";

                // The whole script is passed to -Command inside double quotes, which works because
                // the script itself contains only single quotes.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"{psScript}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                // The error text is read before waiting for exit; standard output holds only
                // ipconfig's short answer, so neither pipe fills before the process exits.
                using var proc = Process.Start(psi);
                // When Process.Start returns null, a fixed message stands in for the error text so
                // the failure branch below still has a reason to show.
                string error = proc == null ? "PowerShell did not start." : await proc.StandardError.ReadToEndAsync();
                if (proc != null)
                {
                    await proc.WaitForExitAsync();
                }

                // A failed adapter change, as without administrator rights, stops the script with
                // a non-zero exit code; its first error line is the reason shown.
                if (proc == null || proc.ExitCode != 0)
                {
                    // Only the first line of standard error is shown; if the error stream is
                    // empty, the message ends after the colon.
                    return (false, $"Failed to configure DNS: {error.Trim().Split('\n')[0].Trim()}");
                }
                // The message repeats the caller's original strings and name, not the parsed
                // addresses.
                return (true, $"✓ Successfully configured {serverName} ({primaryIp}, {secondaryIp}) on all active network adapters!");
            }
            catch (Exception ex)
            {
                // Exceptions, for example a Win32Exception when powershell.exe cannot be started,
                // become a failure tuple rather than propagating.
                return (false, $"Failed to configure DNS: {ex.Message}");
            }
        }

        /// <summary>
        /// Revert all network adapters back to DHCP automatic DNS assignment.
        /// </summary>
        public static async Task<(bool Success, string Message)> RestoreDhcpDnsAsync()
        {
            try
            {
                // -ResetServerAddresses returns each up adapter to automatic assignment; with
                // -ErrorAction Stop the first failing adapter ends the script before the cache
                // flush and the exit 0.
                string psScript = "Get-NetAdapter | Where-Object { $_.Status -eq 'Up' } | ForEach-Object { " +
                                  "  Set-DnsClientServerAddress -InterfaceAlias $_.Name -ResetServerAddresses -ErrorAction Stop " +
                                  "\n}; Clear-DnsClientCache; ipconfig /flushdns; exit 0";

                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"{psScript}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                using var proc = Process.Start(psi);
                // Same order as in ApplyDnsAsync: the error stream is read fully before waiting,
                // then the exit code decides the result.
                string error = proc == null ? "PowerShell did not start." : await proc.StandardError.ReadToEndAsync();
                if (proc != null) await proc.WaitForExitAsync();
                if (proc == null || proc.ExitCode != 0)
                {
                    return (false, $"Failed to restore DHCP DNS: {error.Trim().Split('\n')[0].Trim()}");
                }

                return (true, "✓ Restored automatic default DHCP DNS configuration across all network adapters.");
            }
            catch (Exception ex)
            {
                return (false, $"Failed to restore DHCP DNS: {ex.Message}");
            }
        }

        /// <summary>
        /// Flush Windows DNS Client Cache.
        /// </summary>
        public static async Task<(bool Success, string Message)> FlushDnsCacheAsync()
        {
            try
            {
                // Nothing is redirected here, so no output is read and only the process exit is
                // awaited.
                string psScript = "Clear-DnsClientCache; ipconfig /flushdns; exit 0";
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"{psScript}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                using var proc = Process.Start(psi);
                if (proc != null) await proc.WaitForExitAsync();

                // The exit code is not inspected, and a null process also reaches this line; only
                // an exception from the launch yields false.
                return (true, "⚡ Windows DNS Resolver cache successfully flushed!");
            }
            catch (Exception ex)
            {
                return (false, $"Could not flush DNS cache: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Alias that returns the same task as FlushDnsCacheAsync.
        /// </summary>
        public static Task<(bool Success, string Message)> FlushDnsAsync() => FlushDnsCacheAsync();

        /// <summary>
        /// Captures active DNS addresses configured on the first network interface that is up.
        /// </summary>
        public static async Task<string> GetActiveDnsAsync()
        {
            try
            {
                // Only the first adapter that is up, in Get-NetAdapter order, is queried, and its
                // server addresses are joined with ", " into one line.
                string psScript = "(Get-NetAdapter | Where-Object { $_.Status -eq 'Up' } | Select-Object -First 1 | Get-DnsClientServerAddress).ServerAddresses -join ', '";
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"{psScript}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };

                using var proc = Process.Start(psi);
                if (proc != null)
                {
                    // Standard output is read to the end before waiting, so the process cannot
                    // block on a full pipe while this method waits for it to exit.
                    string output = await proc.StandardOutput.ReadToEndAsync();
                    await proc.WaitForExitAsync();
                    // Empty output yields the same placeholder as a failure, and the benchmark's
                    // substring test then matches no catalog address.
                    return string.IsNullOrWhiteSpace(output) ? "Automatic (DHCP Default)" : output.Trim();
                }
            }
            catch { }

            // A launch failure, a null process or any exception all return the placeholder, so
            // callers cannot tell an error from an adapter without configured servers.
            return "Automatic (DHCP Default)";
        }

        /// <summary>
        /// Public, so code can create instances besides the shared one from Instance; the class has
        /// no instance fields, so they all behave alike.
        /// </summary>
        public DnsOptimizerService() { }
        /// <summary>
        /// Backing field for Instance; the factory runs on first access of Instance.
        /// </summary>
        private static readonly Lazy<DnsOptimizerService> lazy =
            new Lazy<DnsOptimizerService>(() => new DnsOptimizerService());
    }
}
