/*
 * Runs the DNS Optimizer page's actions: it benchmarks providers, applies a provider's DNS to the
 * adapter, restores DHCP and flushes the DNS cache, all through DnsOptimizerService. Each handler
 * disables its button while it awaits the service and reports the outcome with ShowNotification.
 * The latest benchmark is kept in lastDnsBenchmarkResult. After an apply or restore, the code
 * copies that result with new IsActive flags and redraws every row from the copy. With no
 * benchmark yet, it falls back to the service catalog. dnsListContainer must be set before any
 * rows are built.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        // Controls of the DNS Optimizer page, set by RenderDnsOptimizerAsync on each visit.
        private Button benchmarkBtn = null!;
        private Button restoreDhcpBtn = null!;
        private Button flushBtn = null!;
        private TextBlock activeDnsText = null!;
        private StackPanel dnsListContainer = null!;

        /// <summary>
        /// Replaces the rows of the DNS server list with one row per server, in the given order.
        /// </summary>
        private void BuildDnsProviderRows(List<DnsServerEntry> servers)
        {
            // Clearing first means each call replaces the rows rather than adding to them, so an
            // empty list leaves the panel empty.
            dnsListContainer.Children.Clear();
            foreach (var s in servers)
            {
                dnsListContainer.Children.Add(CreateProviderRow(s));
            }
        }

        /// <summary>
        /// Disables the button, runs the benchmark while showing progress, then stores the result
        /// and redraws the label and rows from it.
        /// </summary>
        private async void BenchmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            benchmarkBtn.IsEnabled = false;
            benchmarkBtn.Content = "⏳ Pinging Providers...";
            ShowNotification("⚡ Measuring live ping latency to all DNS providers...", true);

            try
            {
                DnsBenchmarkResult result = await DnsOptimizerService.Instance.BenchmarkDnsServersAsync(status =>
                {
                    // The status text goes through Dispatcher.Invoke so the button content is set
                    // on the UI thread, whichever thread the service reports progress from.
                    Dispatcher.Invoke(() =>
                    {
                        benchmarkBtn.Content = $"⏳ {status}";
                    });
                });

                // Kept so the Apply and Restore handlers can redraw rows with the measured ping
                // times still in place.
                lastDnsBenchmarkResult = result;

                // A blank or whitespace active DNS string is shown as DHCP automatic instead of an
                // empty label.
                activeDnsText.Text = string.IsNullOrWhiteSpace(result.ActiveDnsString) 
                    ? "Active DNS: DHCP Automatic" 
                    : $"Active DNS: {result.ActiveDnsString}";

                BuildDnsProviderRows(result.Servers);

                // When the result names no fastest server, a general completion message is shown
                // instead of a name and ping.
                string msg = result.FastestServer != null
                    ? $"✓ Benchmark Complete! Fastest: {result.FastestServer.Name} ({result.FastestServer.PingMs} ms)"
                    : "✓ DNS Benchmark complete.";
                ShowNotification(msg, true);
            }
            catch (Exception ex)
            {
                ShowNotification($"Benchmark failed: {ex.Message}", false);
            }
            finally
            {
                // This is in finally, so the button is restored whether the benchmark finishes or
                // any step in the try block throws.
                benchmarkBtn.IsEnabled = true;
                benchmarkBtn.Content = "⚡ Run Live Ping Benchmark";
            }
        }

        /// <summary>
        /// The label and rows are reset to DHCP only when the restore reports success; a failure
        /// leaves them showing the DNS that is still set.
        /// </summary>
        private async void RestoreDhcpBtn_Click(object sender, RoutedEventArgs e)
        {
            restoreDhcpBtn.IsEnabled = false;
            var (success, msg) = await DnsOptimizerService.RestoreDhcpDnsAsync();
            ShowNotification(msg, success);
            if (!success)
            {
                restoreDhcpBtn.IsEnabled = true;
                return;
            }

            activeDnsText.Text = "Active DNS: DHCP Automatic";
            if (lastDnsBenchmarkResult != null)
            {
                // The with expression copies each record with IsActive cleared and keeps its ping
                // values. The stored result is then replaced, so later applies start from the DHCP
                // state.
                var resetServers = lastDnsBenchmarkResult.Servers.Select(s => s with { IsActive = false }).ToList();
                lastDnsBenchmarkResult = lastDnsBenchmarkResult with { Servers = resetServers, ActiveDnsString = "DHCP" };
                BuildDnsProviderRows(resetServers);
            }
            else
            {
                // With no benchmark stored, the service catalog is shown so the rows still lose
                // their active marking.
                BuildDnsProviderRows(DnsOptimizerService.Instance.GetCatalog());
            }
            restoreDhcpBtn.IsEnabled = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Border CreateProviderRow(DnsServerEntry server)
        {
            // A PingMs of zero or less counts as not measured and shows "-" with a grey dot. For
            // example, PingMs 23 gives "23 ms", a green dot and cyan text.
            string speedStr = server.PingMs > 0 ? $"{server.PingMs} ms" : "-";
            Brush indicatorBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(170, 170, 170)); // Connecting
            if (server.PingMs > 0)
            {
                indicatorBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 255, 136)); // #2BFF88 Green
            }

            // The active server's row gets a cyan border and the InputBg background; every other
            // row has a transparent border on SurfaceLow.
            var row = new Border
            {
                Style = (Style)Resources["ConfigRow"],
                BorderThickness = new Thickness(1),
                BorderBrush = server.IsActive ? (Brush)FindResource("BrandCyan") : System.Windows.Media.Brushes.Transparent,
                Background = server.IsActive ? (Brush)FindResource("InputBg") : (Brush)FindResource("SurfaceLow")
            };

            Grid grid = new Grid();
            // The star weights 3 : 1.5 : 1.2 : 1 split the row width, so the name column gets 3 of
            // 6.7 parts, about 45 percent.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            StackPanel namePanel = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            if (server.IsActive)
            {
                namePanel.Children.Add(new Ellipse { Width = 8, Height = 8, Fill = (Brush)FindResource("BrandCyan"), Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center });
            }
            namePanel.Children.Add(new TextBlock { Text = server.Name, Foreground = (Brush)FindResource("TextTertiary"), FontSize = 12, FontWeight = FontWeights.Bold, Style = (Style)FindResource("MonoFont"), VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(namePanel, 0);
            grid.Children.Add(namePanel);

            StackPanel ipGroup = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            ipGroup.Children.Add(new Ellipse { Width = 6, Height = 6, Fill = indicatorBrush, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
            ipGroup.Children.Add(new TextBlock { Text = server.PrimaryIp, Foreground = (Brush)FindResource("TextQuaternary"), FontSize = 9.5, Style = (Style)FindResource("MonoFont"), VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(ipGroup, 1);
            grid.Children.Add(ipGroup);

            TextBlock pingText = new() { Text = speedStr, Foreground = server.PingMs > 0 ? (Brush)FindResource("BrandCyan") : (Brush)FindResource("TextQuaternary"), FontSize = 10.5, FontWeight = FontWeights.Bold, Style = (Style)FindResource("MonoFont"), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            Grid.SetColumn(pingText, 2);
            grid.Children.Add(pingText);

            // The active server's button reads "Current", is disabled and is dimmed to 0.6
            // opacity, so it cannot re-apply the DNS already set.
            Button applyBtn = new() { Style = (Style)FindResource("OutlineBtn"), Content = server.IsActive ? "Current" : "Apply", IsEnabled = !server.IsActive, FontSize = 9, Padding = new Thickness(6, 2, 6, 2), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            applyBtn.Opacity = server.IsActive ? 0.6 : 1.0;

            // A local function captures this row's server and applyBtn, so each row's click
            // applies its own provider.
            async void ApplyHandler(object sender, RoutedEventArgs e)
            {
                applyBtn.IsEnabled = false;
                applyBtn.Content = "Applying...";
                var (success, msg) = await DnsOptimizerService.ApplyDnsAsync(server.PrimaryIp, server.SecondaryIp, server.Name);
                ShowNotification(msg, success);

                if (success)
                {
                    // On success the label is read back from the active DNS the service reports,
                    // not taken from the server just applied.
                    var active = await DnsOptimizerService.GetActiveDnsAsync();
                    activeDnsText.Text = $"Active DNS: {active}";

                    if (lastDnsBenchmarkResult != null)
                    {
                        // Only the entry whose Id matches this server is marked active. Rebuilding
                        // the rows replaces this button with a new "Current" one.
                        var updatedServers = lastDnsBenchmarkResult.Servers.Select(s => s with { IsActive = s.Id == server.Id }).ToList();
                        lastDnsBenchmarkResult = lastDnsBenchmarkResult with { Servers = updatedServers, ActiveDnsString = active };
                        BuildDnsProviderRows(updatedServers);
                    }
                    else
                    {
                        var updatedCatalog = DnsOptimizerService.Instance.GetCatalog().Select(s => s with { IsActive = s.Id == server.Id }).ToList();
                        BuildDnsProviderRows(updatedCatalog);
                    }
                }
                else
                {
                    // Only the failure path re-enables this button; on success the rebuild above
                    // has already discarded it.
                    applyBtn.IsEnabled = true;
                    applyBtn.Content = "Apply to Adapter";
                }
            }

            applyBtn.Click += ApplyHandler;
            Grid.SetColumn(applyBtn, 3);
            grid.Children.Add(applyBtn);

            row.Child = grid;
            return row;
        }

        /// <summary>
        /// Flushing changes neither the label nor the rows; it only reports the service's result.
        /// </summary>
        private async void FlushBtn_Click(object sender, RoutedEventArgs e)
        {
            flushBtn.IsEnabled = false;
            var (success, msg) = await DnsOptimizerService.FlushDnsAsync();
            ShowNotification(msg, success);
            flushBtn.IsEnabled = true;
        }
    }
}
