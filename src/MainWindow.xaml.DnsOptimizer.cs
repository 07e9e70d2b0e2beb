/*
 * Builds the DNS page in code inside the window's content panel: a status line with the adapter's
 * current DNS, a card list of public DNS servers, and three buttons for benchmarking, restoring
 * DHCP DNS and flushing the resolver cache. One local render function rebuilds the card list from
 * a list of server entries. It first draws the service's catalog and then redraws with benchmark
 * results, and each card's Apply button sends that card's primary and secondary addresses to the
 * DNS service. A second local function re-reads the active DNS at page load and after a DHCP
 * restore. Service calls are awaited and their outcome shown with ShowNotification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        // This older page copy is not called; its panel is the content panel of the current page.
        private Panel PlanetCardsPanel => ContentPanel;

        /// <summary>
        /// Font family for the active-DNS status line only; the address lines use Consolas
        /// directly.
        /// </summary>
        private const string fontDnsActive = "Segoe UI";

        /// <summary>
        /// Adds to whatever the panel already holds; it does not clear it first.
        /// </summary>
        private async void LoadDnsOptimizer()
        {
            var activeDnsText = new TextBlock
            {
                Text = "Loading active DNS servers...",
                Foreground = (Brush)FindResource("AccentBrush"),
                FontWeight = FontWeights.Bold,
                FontSize = 16,
                Margin = new Thickness(0, 0, 0, 24),
                FontFamily = new FontFamily(fontDnsActive)
            };
            // Holds only the server cards; renderDnsList clears and refills it, so the buttons
            // added after it keep their place while the list is redrawn.
            var listContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 32) };
            var benchmarkBtn = new Button { Style = (Style)FindResource("ActionButtonStyle"), Content = "🚀 SPEED TEST ALL DNS SERVERS", Width = 350, Height = 55, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 32) };
            var restoreDhcpBtn = new Button { Style = (Style)FindResource("WinClientButtonStyle"), Content = "↺ RESTORE DYNAMIC DHCP DNS", Width = 350, Height = 42, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            var flushBtn = new Button { Style = (Style)FindResource("WinClientButtonStyle"), Content = "🧹 FLUSH BROWSER DNS CACHE (ipconfig /flushdns)", Width = 350, Height = 42, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(4, 6, 4, 0) };

            // Children are added in display order: status text, section heading, card list, then
            // the three buttons.
            PlanetCardsPanel.Children.Add(activeDnsText);
            PlanetCardsPanel.Children.Add(new TextBlock { Text = "🌐 PUBLIC DNS SERVER BENCHMARKS", Foreground = (Brush)FindResource("TextPrimaryBrush"), FontSize = 15, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 0, 0, 16) });
            PlanetCardsPanel.Children.Add(listContainer);
            PlanetCardsPanel.Children.Add(benchmarkBtn);
            PlanetCardsPanel.Children.Add(restoreDhcpBtn);
            PlanetCardsPanel.Children.Add(flushBtn);

            // Any failure while reading the DNS is swallowed, which leaves the status text at its
            // last value, "Loading active DNS servers..." on first load. Dispatcher.Invoke puts
            // the text change on the window's UI thread.
            var updateActiveDns = new Func<Task>(async () =>
            {
                try
                {
                    string curDns = await DnsOptimizerService.GetActiveDnsAsync();
                    Dispatcher.Invoke(() => { activeDnsText.Text = $"Connected Network Adapter DNS Configuration: {curDns}"; });
                }
                catch { }
            });
            // The returned task is not awaited, so the page finishes building while the DNS lookup
            // runs.
            updateActiveDns();

            // Rebuilds the whole list from scratch on each call, and an empty list leaves the
            // container blank. Each entry yields one bordered card holding a two-column grid.
            var renderDnsList = new Action<List<DnsServerEntry>>((servers) =>
            {
                listContainer.Children.Clear();
                foreach (var server in servers)
                {
                    // The fastest entry gets the accent border at 1.5 thickness; all others use
                    // the card border at 1.
                    var borderCard = new Border
                    {
                        Background = (Brush)FindResource("PanelBrush"),
                        BorderBrush = server.IsFastest ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
                        BorderThickness = new Thickness(server.IsFastest ? 1.5 : 1),
                        CornerRadius = new CornerRadius(14),
                        Padding = new Thickness(18),
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    var gridLayout = new Grid();
                    // The left column takes the remaining width for name, description and
                    // addresses; the right column sizes itself to the latency badge and the
                    // button.
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var stackLeft = new StackPanel();
                    
                    // Provider Header Info (Name + Tags)
                    var headerContainer = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
                    headerContainer.Children.Add(new TextBlock { Text = server.Name, FontSize = 15, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
                    // The category tag is shown in upper case on a faint translucent background.
                    headerContainer.Children.Add(new Border { Background = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255)), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = server.Category.ToUpperInvariant(), FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextSecondaryBrush") } });
                    
                    // The fastest and active tags are independent, so one card can show both.
                    if (server.IsFastest)
                    {
                        headerContainer.Children.Add(new Border
                        {
                            Background = new SolidColorBrush(Color.FromArgb(40, 234, 179, 8)),
                            BorderBrush = new SolidColorBrush(Color.FromRgb(234, 179, 8)),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(4),
                            Padding = new Thickness(6, 1, 6, 1),
                            Margin = new Thickness(0, 0, 6, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            Child = new TextBlock { Text = "⭐ FASTEST ROUTE", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(250, 204, 21)) }
                        });
                    }

                    if (server.IsActive)
                    {
                        headerContainer.Children.Add(new Border
                        {
                            Background = new SolidColorBrush(Color.FromArgb(40, 34, 197, 94)),
                            BorderBrush = new SolidColorBrush(Color.FromRgb(34, 197, 94)),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(4),
                            Padding = new Thickness(6, 1, 6, 1),
                            VerticalAlignment = VerticalAlignment.Center,
                            Child = new TextBlock { Text = "🟢 ACTIVE ON ADAPTER", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(74, 222, 128)) }
                        });
                    }

                    stackLeft.Children.Add(headerContainer);
                    stackLeft.Children.Add(new TextBlock { Text = server.Description, FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 16, 8) });

                    // IP Container
                    var ipContainer = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                    ipContainer.Children.Add(new TextBlock { Text = $"Primary: {server.PrimaryIp}", FontSize = 11, FontFamily = new FontFamily("Consolas"), FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("AccentBrush"), Margin = new Thickness(0, 0, 16, 0) });
                    ipContainer.Children.Add(new TextBlock { Text = $"Secondary: {server.SecondaryIp}", FontSize = 11, FontFamily = new FontFamily("Consolas"), Foreground = (Brush)FindResource("MutedBrush") });
                    stackLeft.Children.Add(ipContainer);

                    Grid.SetColumn(stackLeft, 0);
                    gridLayout.Children.Add(stackLeft);

                    // Right Action Panel (Latency Badge + Apply Button)
                    var stackRight = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                    
                    var pingBadge = new Border
                    {
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(12, 6, 12, 6),
                        Margin = new Thickness(0, 0, 12, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    // A PingMs of zero or less means no measurement and gives the neutral "— ms"
                    // badge. Measured values pick one of three colors: up to 25 ms the first, over
                    // 25 up to 50 the second, above 50 the third; e.g. 18 ms uses the first and 72
                    // ms the third.
                    if (server.PingMs > 0)
                    {
                        Color badgeColor;
                        if (server.PingMs <= 25) badgeColor = Color.FromRgb(34, 197, 94);
                        else if (server.PingMs <= 50) badgeColor = Color.FromRgb(234, 179, 8);
                        else badgeColor = Color.FromRgb(239, 68, 68);

                        // The badge background is the same color at alpha 30, with the full color
                        // for the border and text.
                        pingBadge.Background = new SolidColorBrush(Color.FromArgb(30, badgeColor.R, badgeColor.G, badgeColor.B));
                        pingBadge.BorderBrush = new SolidColorBrush(badgeColor);
                        pingBadge.BorderThickness = new Thickness(1);
                        pingBadge.Child = new TextBlock { Text = $"{server.PingMs} ms", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(badgeColor) };
                    }
                    else
                    {
                        pingBadge.Background = (Brush)FindResource("SidebarBrush");
                        pingBadge.BorderBrush = (Brush)FindResource("CardBorderBrush");
                        pingBadge.BorderThickness = new Thickness(1);
                        pingBadge.Child = new TextBlock { Text = "— ms", FontSize = 13, Foreground = (Brush)FindResource("MutedBrush") };
                    }

                    // The label and colors depend on IsActive, but the button stays enabled, so
                    // clicking an active entry applies the same addresses again.
                    var applyBtn = new Button
                    {
                        Content = server.IsActive ? "✓ Active" : "Apply to Adapter",
                        Background = server.IsActive ? (Brush)FindResource("SidebarBrush") : (Brush)FindResource("AccentBrush"),
                        BorderBrush = server.IsActive ? (Brush)FindResource("CardBorderBrush") : Brushes.Transparent,
                        BorderThickness = new Thickness(server.IsActive ? 1 : 0),
                        Foreground = server.IsActive ? (Brush)FindResource("TextPrimaryBrush") : Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 11.5,
                        Padding = new Thickness(14, 8, 14, 8),
                        Cursor = System.Windows.Input.Cursors.Hand,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    // The handler captures this iteration's server, so each card applies its own
                    // addresses. The list is not redrawn after applying, so the Active tags change
                    // only on the next render.
                    applyBtn.Click += async (s, ev) =>
                    {
                        var (success, msg) = await Task.Run(() => DnsOptimizerService.ApplyDnsAsync(server.PrimaryIp, server.SecondaryIp, server.Name));
                        Dispatcher.Invoke(() => ShowNotification(success ? $"Successfully routed DNS to {server.Name} ({server.PrimaryIp}) on adapter!" : msg, success));
                    };

                    stackRight.Children.Add(pingBadge);
                    stackRight.Children.Add(applyBtn);
                    Grid.SetColumn(stackRight, 1);
                    gridLayout.Children.Add(stackRight);

                    borderCard.Child = gridLayout;
                    listContainer.Children.Add(borderCard);
                }
            });

            // Populate grid with active catalog
            renderDnsList(DnsOptimizerService.Instance.GetCatalog());

            // The button text doubles as the progress display: the service's status callback is
            // passed through the dispatcher into the button content, and the original label is
            // restored after both success and failure.
            benchmarkBtn.Click += async (s, e) =>
            {
                benchmarkBtn.Content = "⏳ Running Parallel Latency Ping Tests...";
                try
                {
                    var results = await DnsOptimizerService.Instance.BenchmarkDnsServersAsync((status) =>
                        Dispatcher.Invoke(() => benchmarkBtn.Content = $"⏳ {status}"));

                    // The returned Servers list replaces the catalog cards; its entries' PingMs,
                    // IsFastest and IsActive drive the badges.
                    renderDnsList(results.Servers);
                    benchmarkBtn.Content = "🚀 SPEED TEST ALL DNS SERVERS";
                    ShowNotification("Parallel latency analysis finished successfully!", true);
                }
                catch (Exception ex)
                {
                    benchmarkBtn.Content = "🚀 SPEED TEST ALL DNS SERVERS";
                    ShowNotification($"Benchmark failed: {ex.Message}", false);
                }
            };

            restoreDhcpBtn.Click += async (s, e) =>
            {
                // Resets the adapters to automatic (DHCP) DNS.
                var (success, msg) = await Task.Run(() => DnsOptimizerService.RestoreDhcpDnsAsync());
                // Not awaited, so the notification can appear before the status text shows the
                // restored DNS.
                updateActiveDns();
                Dispatcher.Invoke(() => ShowNotification(success ? "DNS reverted to default DHCP allocation successfully!" : msg, success));
            };

            flushBtn.Click += async (s, e) =>
            {
                // The flush task's result is not read; the success notification follows whenever
                // the task completes without throwing.
                await Task.Run(() => DnsOptimizerService.FlushDnsCacheAsync());
                ShowNotification("System DNS resolver cache flushed successfully!", true);
            };
        }
    }
}
