/*
 * Builds two pages of the main window inside ContentPanel: a DNS latency page and a registry tweak
 * inspector. Each render clears the panel, sets the header texts, builds an action card of
 * buttons, stores the controls that other members need in fields, and appends an empty list
 * container below the card. The DNS page fills its list at once from the last benchmark or the
 * service catalog and looks up the active DNS in the background. The inspector page awaits a first
 * scan before it returns, and its Scan button runs the same scan again.
 */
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
        /// Rebuilds the DNS page from scratch on each call. The handlers below read the controls
        /// built here from the page fields, so each visit to the page gets a fresh set of buttons
        /// and handlers.
        /// </summary>
        private async Task RenderDnsOptimizerAsync()
        {
            // Clearing first drops the previous page's controls, so the cards below are the only
            // content and repeat visits do not stack copies.
            ContentPanel.Children.Clear();
            SectionSummary.Text = "ExitLag-Style DNS Latency Benchmark & Dynamic Network Adapter Optimizer";
            PageStatus.Text = "READY";
            // This count is a fixed literal and is not computed from the catalog or benchmark list
            // shown below.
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
            // The bottom margin separates the action card from the server rows added after it.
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

            // A WrapPanel lets the three buttons and the DNS label flow onto a second line when
            // the window is narrow.
            var btnGrid = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // The buttons are stored in fields rather than locals so other members can reach them,
            // and every render replaces them with new instances.
            benchmarkBtn = new Button 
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
            restoreDhcpBtn = new Button 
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
            flushBtn = new Button 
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
            // The label starts empty and is filled later by the background lookup, so it stays
            // blank until that lookup finishes.
            activeDnsText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Foreground = (Brush)FindResource("MutedBrush"), FontSize = 11, Margin = new Thickness(6, 0, 0, 8) };

            btnGrid.Children.Add(benchmarkBtn);
            btnGrid.Children.Add(restoreDhcpBtn);
            btnGrid.Children.Add(flushBtn);
            btnGrid.Children.Add(activeDnsText);

            actionPanel.Children.Add(btnGrid);
            actionCard.Child = actionPanel;
            ContentPanel.Children.Add(actionCard);

            // Added after the action card, so the provider rows render beneath the buttons; the
            // field gives the row builder and handlers a single target to refill.
            dnsListContainer = new StackPanel();
            ContentPanel.Children.Add(dnsListContainer);

            // The lookup runs on a pool thread and is not awaited, so the page shows right away.
            // Nothing observes the discarded task, so a failure inside it does not reach this
            // method.
            _ = Task.Run(async () =>
            {
                string? activeDns = await DnsOptimizerService.GetActiveDnsAsync();
                // WPF controls can only be touched on the UI thread, so the result is marshalled
                // back through the Dispatcher. The lambda reads the activeDnsText field when it
                // runs, so a re-render that finishes first means the newest label is updated.
                Dispatcher.Invoke(() =>
                {
                    // Null, empty or whitespace-only results are all treated as no static DNS and
                    // shown as the DHCP text.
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
                // Results from an earlier benchmark survive between visits, so returning to the
                // page shows the last measured servers instead of the plain catalog. An existing
                // result with zero servers falls through to the catalog branch.
                BuildDnsProviderRows(lastDnsBenchmarkResult.Servers);
            }
            else
            {
                BuildDnsProviderRows(DnsOptimizerService.Instance.GetCatalog());
            }

            // Event bindings
            benchmarkBtn.Click += BenchmarkBtn_Click;
            // Handlers are attached to the buttons created in this call, and every render makes
            // new buttons, so a handler is never added twice to the same button.
            restoreDhcpBtn.Click += RestoreDhcpBtn_Click;
            flushBtn.Click += FlushBtn_Click;
        }

        /// <summary>
        /// Rebuilds the registry inspector page and awaits one full scan before completing, so
        /// callers that await it get a page whose tweak list is already filled. The header shows
        /// scanning state until that scan updates it.
        /// </summary>
        private async Task RenderAppliedTweaksInspectorAsync()
        {
            ContentPanel.Children.Clear();
            SectionSummary.Text = "Live Windows Registry Inspector & Deep Rollback Center";
            // These placeholder texts stay until the scan updates the page.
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
            // The badge background is the same sky blue as its border and text, but with alpha 40
            // of 255 (about 16 percent opacity), so it reads as a faint tint behind the bright
            // outline.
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
            // Kept in a field so code outside this method can replace the placeholder once the
            // audit has counted the applied tweaks.
            countBadgeText = new TextBlock
            {
                Text = "⚡ Auditing Registry...",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248))
            };
            countBadge.Child = countBadgeText;

            // Placing both badges in one horizontal row keeps the count next to the mode label.
            // The row's bottom margin replaces the margin the DNS page puts on its own badge.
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

            // A plain horizontal StackPanel is used here, unlike the WrapPanel on the DNS page, so
            // the two buttons stay on one line and do not wrap.
            var btnGrid = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // The scan button only needs its click lambda below, so it stays a local; the rollback
            // button goes into a field.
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
            // The red border and text set this button apart from the accent-filled scan button.
            rollbackAllBtn = new Button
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

            // Rows from each scan go into this container, and the field lets the scan code find it
            // after the render returns.
            listContainer = new StackPanel();
            ContentPanel.Children.Add(listContainer);

            // The async lambda re-runs the same scan as the initial load below, so a manual rescan
            // and the first visit produce the same view.
            scanBtn.Click += async (s, e) => await RenderTweakInspectorViewAsync();
            rollbackAllBtn.Click += RollbackAllBtn_Click;

            // Awaited so the initial audit finishes before this render task completes. A caller
            // that awaits the render therefore sees the list already populated.
            await RenderTweakInspectorViewAsync();
        }
    }
}
