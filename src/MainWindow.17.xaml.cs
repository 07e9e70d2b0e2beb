using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the DNS page from scratch on each call. The handlers below capture the controls
        /// built here, so each visit to the page gets a fresh set of buttons and handlers.
        /// </summary>
        private async Task RenderDnsOptimizerAsync()
        {
            ContentPanel.Children.Clear();
            SectionSummary.Text = "ExitLag-Style DNS Latency Benchmark & Dynamic Network Adapter Optimizer";
            PageStatus.Text = "READY";
            PageCount.Text = "6 SERVERS";

            // Control actions panel card
            var actionCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(20)
            };
            actionCard.Margin = new Thickness(0, 0, 0, 16);
            var actionPanel = new StackPanel();
            var modeBadge = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 8),
                Child = new TextBlock { Text = "🌐 NETWORK PING BENCHMARK", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            };
            actionPanel.Children.Add(modeBadge);

            actionPanel.Children.Add(new TextBlock { Text = "ExitLag-Style DNS Latency Benchmark & Adapter Routing", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
            actionPanel.Children.Add(new TextBlock 
            { 
                Text = "Benchmarks live ICMP round-trip times to top esports DNS backbones. Routing through the lowest-latency DNS resolver drastically reduces domain resolution lag, prevents matchmaking queue jitter in Fortnite and Valorant, and stabilizes packet delivery across your active network adapter.", 
                FontSize = 12, 
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 14), 
                TextWrapping = TextWrapping.Wrap, 
                LineHeight = 18 
            });

            var btnGrid = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var benchmarkBtn = new Button 
            { 
                Content = "⚡ Run Live Ping Benchmark", 
                Background = (Brush)FindResource("AccentBrush"), 
                Foreground = Brushes.Black, 
                FontWeight = FontWeights.Bold,
                FontSize = 12, 
                Padding = new Thickness(16, 9, 16, 9), 
                Margin = new Thickness(0, 0, 8, 8), 
                Cursor = Cursors.Hand 
            };
            var restoreDhcpBtn = new Button 
            { 
                Content = "↩\uFE0F Reset to DHCP (Auto)", 
                Background = (Brush)FindResource("SidebarBrush"), 
                BorderBrush = (Brush)FindResource("CardBorderBrush"), 
                BorderThickness = new Thickness(1), 
                Foreground = (Brush)FindResource("TextPrimaryBrush"), 
                FontWeight = FontWeights.SemiBold, 
                FontSize = 11.5,
                Padding = new Thickness(14, 8, 14, 8), 
                Margin = new Thickness(0, 0, 8, 8), 
                Cursor = Cursors.Hand 
            };
            var flushBtn = new Button 
            { 
                Content = "🧹 Flush DNS Cache", 
                Background = (Brush)FindResource("SidebarBrush"), 
                BorderBrush = (Brush)FindResource("CardBorderBrush"), 
                BorderThickness = new Thickness(1), 
                Foreground = (Brush)FindResource("TextSecondaryBrush"), 
                FontWeight = FontWeights.SemiBold, 
                FontSize = 11.5,
                Padding = new Thickness(14, 8, 14, 8), 
                Margin = new Thickness(0, 0, 8, 8), 
                Cursor = Cursors.Hand 
            };
            var activeDnsText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Foreground = (Brush)FindResource("MutedBrush"), FontSize = 11, Margin = new Thickness(6, 0, 0, 8) };

            btnGrid.Children.Add(benchmarkBtn);
            btnGrid.Children.Add(restoreDhcpBtn);
            btnGrid.Children.Add(flushBtn);
            btnGrid.Children.Add(activeDnsText);

            actionPanel.Children.Add(btnGrid);
            actionCard.Child = actionPanel;
            ContentPanel.Children.Add(actionCard);

            var listContainer = new StackPanel();
            ContentPanel.Children.Add(listContainer);

            // Fire-and-forget: the page finishes building without waiting for the adapter query. A
            // failure in GetActiveDnsAsync is never observed here, so activeDnsText would keep its
            // empty initial text.
            _ = Task.Run(async () =>
            {
                string? activeDns = await DnsOptimizerService.GetActiveDnsAsync();
                // The continuation runs on a thread-pool thread, so the TextBlock must be updated
                // through the Dispatcher.
                Dispatcher.Invoke(() =>
                {
                    // A null, empty or whitespace-only answer counts as automatic (DHCP) DNS
                    // rather than as an error.
                    if (!string.IsNullOrWhiteSpace(activeDns))
                    {
                        activeDnsText.Text = StringResources.ActiveDnsTracking(activeDns);
                    }
                    else
                    {
                        activeDnsText.Text = StringResources.DnsAdapterDHCP;
                    }
                });
            });

            // Initial paint of the last benchmark results or the DNS server catalog
            if (lastDnsBenchmarkResult != null && lastDnsBenchmarkResult.Servers.Count > 0)
            {
                // A previous benchmark kept in lastDnsBenchmarkResult is shown again when the page
                // is rebuilt, so returning to this page does not lose measured latencies. A result
                // with zero servers falls back to the plain catalog.
                PasteDnsServersToUI(lastDnsBenchmarkResult.Servers);
            }
            else
            {
                PasteDnsServersToUI(DnsOptimizerService.Instance.GetCatalog());
            }

            // Event bindings
            benchmarkBtn.Click += async (s, e) =>
            {
                // The button is disabled while a benchmark runs, so a second click cannot start an
                // overlapping run. Both the success and the failure path turn it back on.
                benchmarkBtn.IsEnabled = false;
                benchmarkBtn.Content = StringResources.BtnPingServers;
                
                // Set all server cards to testing state
                foreach (var srv in DnsOptimizerService.Instance.GetCatalog())
                {
                    // Cards are keyed by server IP. Every catalog entry is reset before pinging,
                    // so no card keeps a latency from an earlier run.
                    UpdateDnsServerCardStatus(srv.Ip, "TESTING...", (Brush)FindResource("MutedBrush"), "--");
                }

                // Progress<T> created on the UI thread already posts callbacks back to that
                // thread. The extra Dispatcher.Invoke is harmless there, but it keeps the callback
                // correct if this object is ever created off the UI thread.
                var progress = new Progress<Services.DnsSetProgress>(prog =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // A report with no current server and no partial results is only a status
                        // message. It is logged and skips the card updates.
                        if (prog.CurrentServer == null && prog.PartialResults.Count == 0)
                        {
                            ExecuteLog($"{StringResources.IconBroadcast} {prog.Status}");
                            return;
                        }

                        // PartialResults may contain servers already shown in earlier reports.
                        // Rewriting their cards each time is idempotent.
                        foreach (var srv in prog.PartialResults)
                        {
                            // A negative Rtt means the server did not answer and is shown as a
                            // timeout.
                            if (srv.Rtt >= 0)
                            {
                                // The latency is clamped to at least 1 ms so a sub-millisecond
                                // reply never reads as 0ms. For example, an Rtt of 0.4 becomes 1
                                // and an Rtt of 23.7 becomes 23 after truncation.
                                int latency = (int)Math.Max(1, srv.Rtt);
                                // Replies of 10 ms or less get the LOCAL tag, for example 8ms
                                // gives "8ms (LOCAL)". Anything slower is tagged LIVE, for example
                                // 23ms gives "23ms OK".
                                string tag = latency <= 10 ? "LOCAL" : "LIVE";
                                string statusLbl = latency <= 10 ? $"{latency}ms (LOCAL)" : $"{latency}ms OK";
                                UpdateDnsServerCardStatus(srv.Ip, statusLbl, (Brush)FindResource("AccentBrush"), $"{StringResources.BadgeLive} {tag}");
                            }
                            else
                            {
                                UpdateDnsServerCardStatus(srv.Ip, StringResources.BadgeTimeout, Brushes.Red, StringResources.BadgeOffline);
                            }
                        }

                        if (prog.CurrentServer != null)
                        {
                            ExecuteLog($"{StringResources.IconRadar} {prog.Status}");
                        }
                    });
                });

                try
                {
                    var result = await DnsOptimizerService.Instance.BenchmarkAsync(progress);
                    // The result is stored before the UI refresh, so a later rebuild of this page
                    // repaints it.
                    lastDnsBenchmarkResult = result;
                    
                    Dispatcher.Invoke(() =>
                    {
                        benchmarkBtn.IsEnabled = true;
                        benchmarkBtn.Content = StringResources.BtnRunBenchmark;
                        
                        PasteDnsServersToUI(result.Servers);

                        // When IsFiltered is set, the adapter blocks ICMP and the servers hold
                        // simulated rather than measured values. The log says so instead of naming
                        // a best server.
                        if (result.IsFiltered)
                        {
                            ExecuteLog($"{StringResources.IconShield} Adapter {result.ActiveAdapterName} is filtering ICMP. ExitLag-style simulated benchmarks loaded.");
                        }
                        else
                        {
                            // Best may be null. The null-conditional operators then print empty
                            // values instead of throwing.
                            ExecuteLog($"{StringResources.IconCheckmark} Network ping analysis complete! Best server: {result.Best?.Rtt}ms {result.Best?.Name}");
                        }
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        benchmarkBtn.IsEnabled = true;
                        benchmarkBtn.Content = StringResources.BtnRunBenchmark;
                        // On failure the cards are reset to the unmeasured catalog, so no card is
                        // left stuck at "TESTING...". lastDnsBenchmarkResult is not changed.
                        PasteDnsServersToUI(DnsOptimizerService.Instance.GetCatalog());
                        ExecuteLog($"{StringResources.DnsErrorPingBenchmark(ex.Message)}");
                    });
                }
            };

            restoreDhcpBtn.Click += async (s, e) =>
            {
                restoreDhcpBtn.IsEnabled = false;
                ExecuteLog("↩️ Resetting active network adapter DNS to Automatic DHCP & Windows defaults...");
                try
                {
                    // The call returns the name of the adapter it reset, and that name is used in
                    // the log line.
                    string adapter = await DnsOptimizerService.Instance.RestoreDhcpAsync();
                    Dispatcher.Invoke(() =>
                    {
                        restoreDhcpBtn.IsEnabled = true;
                        // The label is set directly rather than by querying the adapter again, on
                        // the assumption that the reset succeeded.
                        activeDnsText.Text = StringResources.DnsAdapterDHCP;
                        ExecuteLog($"✅ Network Adapter {adapter} successfully restored to factory DHCP defaults.");
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        restoreDhcpBtn.IsEnabled = true;
                        ExecuteLog($"{StringResources.DnsErrorProfileReset(ex.Message)}");
                    });
                }
            };

            flushBtn.Click += async (s, e) =>
            {
                flushBtn.IsEnabled = false;
                ExecuteLog("🧹 Running ipconfig /flushdns and clearing DNS cache...");
                try
                {
                    await DnsOptimizerService.FlushDnsCacheAsync();
                    Dispatcher.Invoke(() =>
                    {
                        flushBtn.IsEnabled = true;
                        ExecuteLog("✅ Windows DNS cache flushed successfully!");
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        flushBtn.IsEnabled = true;
                        // The flush error reuses the ping-benchmark error message.
                        ExecuteLog($"{StringResources.DnsErrorPingBenchmark(ex.Message)}");
                    });
                }
            };
        }

        /// <summary>
        /// Rebuilds the registry audit page and runs one scan right away. Clicking the scan button
        /// repeats the same scan later.
        /// </summary>
        private async Task RenderAppliedTweaksInspectorAsync()
        {
            ContentPanel.Children.Clear();
            SectionSummary.Text = "Live Windows Registry Inspector & Deep Rollback Center";
            PageStatus.Text = "SCANNING...";
            PageCount.Text = "AUDITING";

            // Main header + header actions card
            var actionCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(20)
            };
            actionCard.Margin = new Thickness(0, 0, 0, 16);
            var actionPanel = new StackPanel();
            var modeBadge = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                HorizontalAlignment = HorizontalAlignment.Left,
                Child = new TextBlock { Text = "🔍 REGISTRY AUDIT & ROLLBACK HUB", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            };
            // The colors are built inline rather than taken from the theme resources, so this
            // badge does not follow theme brush changes.
            var countBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 56, 189, 248)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // This is a placeholder shown until the first scan completes.
            var countBadgeText = new TextBlock
            {
                Text = "⚡ Auditing Registry...",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248))
            };
            countBadge.Child = countBadgeText;

            var infoStack = new StackPanel 
            { 
                Orientation = System.Windows.Controls.Orientation.Horizontal, 
                Margin = new Thickness(0, 0, 0, 8) 
            };
            infoStack.Children.Add(modeBadge);
            infoStack.Children.Add(countBadge);
            actionPanel.Children.Add(infoStack);

            actionPanel.Children.Add(new TextBlock { Text = "Live Applied System Tweaks & 50Hz Mouse Throttle Inspector", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
            actionPanel.Children.Add(new TextBlock 
            { 
                Text = "Directly queries live Windows kernel and registry keys to identify every applied esports optimization and custom override on your machine — including MMCSS, Win32PrioritySeparation, Network Throttling, and the hidden 50Hz Background Raw Mouse Throttle (RawMouseThrottleDuration). Each tweak displays its exact active value versus factory stock default with 1-click restore.", 
                FontSize = 12, 
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 14), 
                TextWrapping = TextWrapping.Wrap, 
                LineHeight = 18 
            });

            // A StackPanel does not wrap, unlike the WrapPanel on the DNS page. On a narrow window
            // the two buttons stay on one line and can be clipped.
            var btnGrid = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var scanBtn = new Button 
            { 
                Content = "🔍 Scan Registry Now", 
                Background = (Brush)FindResource("AccentBrush"), 
                Foreground = Brushes.Black, 
                FontWeight = FontWeights.Bold, 
                FontSize = 12,
                Padding = new Thickness(16, 9, 16, 9), 
                Margin = new Thickness(0, 0, 8, 0), 
                Cursor = Cursors.Hand 
            };
            var rollbackAllBtn = new Button
            {
                Content = "↩\uFE0F Rollback All to Windows Stock",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                FontWeight = FontWeights.SemiBold,
                FontSize = 11.5,
                Padding = new Thickness(14, 8, 14, 8),
                Cursor = Cursors.Hand
            };

            btnGrid.Children.Add(scanBtn);
            btnGrid.Children.Add(rollbackAllBtn);
            actionPanel.Children.Add(btnGrid);
            actionCard.Child = actionPanel;
            ContentPanel.Children.Add(actionCard);

            var listContainer = new StackPanel();
            ContentPanel.Children.Add(listContainer);

            // The scan and rollback handlers are not disabled while running. Repeated clicks can
            // start overlapping scans or rollbacks.
            scanBtn.Click += async (s, e) => await ScanAndRenderAuditCardsAsync();
            rollbackAllBtn.Click += async (s, e) => await RollbackAllOptimizationsAsync();

            // This is awaited so the caller's task completes only after the first audit has been
            // rendered.
            await ScanAndRenderAuditCardsAsync();
        }
    }
}
