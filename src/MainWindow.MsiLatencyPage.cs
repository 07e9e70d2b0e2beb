/*
 * Builds the MSI and USB latency page of the main window in code: a header card with an
 * optimize-all button and a rescan button, then one card per scanned device with a toggle button.
 * The header is added first, and the device scan runs on a worker thread through Task.Run. After
 * that await, the render checks that its own header is still in ContentPanel before it adds cards.
 * Both buttons that change interrupt modes check PrivilegeService.IsAdministrator, report through
 * ShowNotification and then re-render the whole page so the cards show the new state.
 */
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds a small bordered "label: value" chip; the label is muted and the caller picks the
    /// value colour, so for example label "CPU" and value "12" read "CPU: 12".
    /// </summary>
    private Border CreateMetricPill(string label, string value, Brush valueBrush)
    {
        var border = new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(4, 0, 0, 0)
        };
        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        stack.Children.Add(new TextBlock { Text = label + ": ", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
        stack.Children.Add(new TextBlock { Text = value, FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = valueBrush });
        border.Child = stack;
        return border;
    }

    /// <summary>
    /// Event handlers cannot return a Task, so the async lambda below is what awaits the caller's
    /// delegate; the caller only supplies the work to run on click.
    /// </summary>
    private Button CreateToolbarButton(string text, Func<Task> onClick)
    {
        var btn = new Button
        {
            Content = text,
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Padding = new Thickness(10, 5, 10, 5),
            Margin = new Thickness(0, 0, 6, 0),
            FontSize = 11,
            Cursor = System.Windows.Input.Cursors.Hand
        };

        btn.Click += async (_, _) => await onClick();
        return btn;
    }

    /// <summary>
    /// Rebuilds the page from nothing on every call, including the re-renders triggered by this
    /// page's own buttons, so no device card outlives a render.
    /// </summary>
    private async Task RenderMsiLatencyAsync()
    {
        // Clearing first means a re-render replaces the old header and cards instead of appending
        // below them.
        ContentPanel.Children.Clear();
        SectionSummary.Text = "Hardware Interrupt Management · PCI MSI Mode Optimization";
        PageStatus.Text = "MSI & USB Latency";
        // This page has no item count, so the shared count label is blanked.
        PageCount.Text = string.Empty;

        var headerBorder = new Border
        {
            Background = (Brush)FindResource("AccentPanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 18, 22, 18),
            Margin = new Thickness(0, 0, 0, 20)
        };

        var headerGrid = new Grid();
        // The star column takes the remaining width for the wrapping description, and the auto
        // column sizes to the action buttons.
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var titleHeaderRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        var badge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(0, 0, 8, 0)
        };
        badge.Child = new TextBlock { Text = "⚡ HARDWARE INTERRUPT ENGINE", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") };
        titleHeaderRow.Children.Add(badge);
        titleStack.Children.Add(titleHeaderRow);
        titleStack.Children.Add(new TextBlock { Text = "Message Signaled Interrupts (MSI) & USB Latency", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        titleStack.Children.Add(new TextBlock
        {
            Text = "Switches GPU, USB Controllers, and Network cards from legacy shared IRQ line interrupts to Message Signaled Interrupts with High Priority. Eliminates peripheral lag, packet jitter, and frame drops.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 12,
            Margin = new Thickness(0, 4, 18, 0)
        });

        headerGrid.Children.Add(titleStack);

        var actionsPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var btnOptimizeAll = new Button
        {
            Content = "⚡ 1-Click Optimize All Gaming Devices",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = new SolidColorBrush(Color.FromRgb(7, 11, 18)),
            FontWeight = FontWeights.Bold,
            FontSize = 12,
            Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(0, 0, 0, 8)
        };
        // The steps run in order: privilege check, optimize, notify, re-render; without admin
        // rights nothing is changed and the page is not rebuilt.
        btnOptimizeAll.Click += async (_, _) =>
        {
            if (!PrivilegeService.IsAdministrator)
            {
                ShowNotification("Administrator privileges required to configure PCI hardware interrupts.", false);
                return;
            }
            // The counts come back as a tuple, so (3, 1) shows "MSI Mode optimized for 3 gaming
            // controllers (1 skipped)." This call runs on the UI thread, unlike the scan.
            var (success, skipped) = msiService.OptimizeAllGamingDevices();
            ShowNotification($"MSI Mode optimized for {success} gaming controllers ({skipped} skipped).", true);
            // Re-rendering rescans, so the cards reflect whatever the optimize step actually
            // changed.
            await RenderMsiLatencyAsync();
        };
        actionsPanel.Children.Add(btnOptimizeAll);

        var btnRescan = new Button
        {
            Content = "🔄 Re-scan Devices",
            Padding = new Thickness(14, 6, 14, 6)
        };
        // Rescan needs no extra logic, because every render already performs a fresh scan.
        btnRescan.Click += async (_, _) => await RenderMsiLatencyAsync();
        actionsPanel.Children.Add(btnRescan);

        // Places the buttons in the auto-width right column of the header grid.
        Grid.SetColumn(actionsPanel, 1);
        headerGrid.Children.Add(actionsPanel);
        headerBorder.Child = headerGrid;
        ContentPanel.Children.Add(headerBorder);

        // The scan runs off the UI thread so the header stays responsive, and the await resumes on
        // the UI context where the cards are built.
        var devices = await Task.Run(() => msiService.ScanDevices());
        // A later render or another page may have replaced this header while the scan ran.
        if (!ContentPanel.Children.Contains(headerBorder)) return;

        // With an empty list, only a message is added under the header and no cards are built.
        if (devices.Count == 0)
        {
            ContentPanel.Children.Add(new TextBlock { Text = "No PCI controllers detected.", Foreground = (Brush)FindResource("MutedBrush") });
            return;
        }

        foreach (var dev in devices)
        {
            var card = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = dev.MsiSupported ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var infoStack = new StackPanel();
            var nameRow = new StackPanel { Orientation = Orientation.Horizontal };

            // Matching on the lower-invariant class lets "Display" and "DISPLAY" both pick the
            // same icon; any class not listed gets the generic bolt.
            string typeIcon = dev.DeviceClass.ToLowerInvariant() switch
            {
                "display" => "🎮",
                "usb" => "🖱️",
                "net" => "🌐",
                "media" => "🔊",
                _ => "⚡"
            };

            nameRow.Children.Add(new TextBlock
            {
                Text = $"{typeIcon}  {dev.Name}",
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush")
            });

            var tagBorder = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(8, 0, 0, 0)
            };
            tagBorder.Child = new TextBlock { Text = dev.DeviceClass.ToUpperInvariant(), FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") };
            nameRow.Children.Add(tagBorder);
            infoStack.Children.Add(nameRow);

            // The status line treats MsiSupported as "currently in MSI mode", and only then shows
            // the priority label.
            string statusTag = dev.MsiSupported ? $"⚡ Mode: MSI Active  ·  Priority: {dev.PriorityLabel}" : "Mode: Legacy Line Interrupt (Default)";
            infoStack.Children.Add(new TextBlock
            {
                Text = statusTag,
                Foreground = dev.MsiSupported ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush"),
                FontSize = 12,
                Margin = new Thickness(0, 4, 0, 0),
                FontWeight = FontWeights.SemiBold
            });

            grid.Children.Add(infoStack);

            // The label flips with the flag: "Undo" when the device's MsiSupported flag is set,
            // and "Apply" when it is not.
            var btnAction = new Button
            {
                Content = dev.MsiSupported ? "Undo" : "Apply",
                Background = dev.MsiSupported ? (Brush)FindResource("SidebarBrush") : (Brush)FindResource("AccentBrush"),
                Foreground = dev.MsiSupported ? (Brush)FindResource("TextPrimaryBrush") : Brushes.Black,
                FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(20, 7, 20, 7),
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(btnAction, 1);
            btnAction.Click += async (_, _) =>
            {
                if (!PrivilegeService.IsAdministrator)
                {
                    ShowNotification("Administrator privileges required to change device interrupt modes.", false);
                    return;
                }
                // Passing the inverse of the current flag makes each click a toggle; each card's
                // lambda captures its own dev, because a foreach variable is fresh per iteration.
                var res = msiService.SetMsiMode(dev, !dev.MsiSupported, 3);
                ShowNotification(res.Message, res.Success);
                // The page is rebuilt from a new scan, so this dev object is not read again after
                // the change.
                await RenderMsiLatencyAsync();
            };

            grid.Children.Add(btnAction);
            card.Child = grid;
            ContentPanel.Children.Add(card);
        }
    }

    /// <summary>
    /// Picks a status sentence by precedence: unsupported first, then not implemented, then three
    /// exact detail strings passed through, then a mapping from status. For example, supported and
    /// implemented with detail "Optimization Applied" and status Disabled returns "Optimization
    /// Applied", because the detail wins.
    /// </summary>
    private static string ProfessionalStatus(bool implemented, bool supported, TweakStatus status, string detail)
    {
        if (!supported) return "NOT SUPPORTED ON THIS SYSTEM";
        if (!implemented) return "Scheduled for a verified implementation";
        // Only these three exact, case-sensitive strings pass through; any other detail, such as
        // "Custom", is ignored and the status decides.
        if (!string.IsNullOrWhiteSpace(detail) && (detail == "Optimization Ready" || detail == "Stock Configuration" || detail == "Optimization Applied"))
            return detail;

        // Status values not listed here fall back to "Optimization Ready".
        return status switch
        {
            TweakStatus.Enabled => "Optimization Applied",
            TweakStatus.Disabled => "Stock Configuration",
            TweakStatus.Partial => "Partially Applied",
            TweakStatus.Error => "Status Check Failed",
            TweakStatus.NotImplemented => "Scheduled for a verified implementation",
            _ => "Optimization Ready"
        };
    }
}
