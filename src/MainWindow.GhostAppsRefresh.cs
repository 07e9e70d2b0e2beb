/*
 * Rebuilds the two ghost-app panels from a fresh scan: the watcher's statuses are read on a worker
 * thread, each entry is sorted into the blocker or telemetry list by its name, and a card is drawn
 * for it. The per-list counts then drive the empty-list placeholders, the two summary labels and a
 * closing notification. RefreshGhostAppsNow_Click asks the watcher to refresh and kill telemetry
 * first, then reuses the same rendering path so the panels show the state after those calls.
 */
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using planet_tweaks.TweakProviders;
using WinForms = System.Windows.Forms;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    // ── REFRESH ───────────────────────────────

    private async void refreshBtn_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled through the 200 ms pause and the scan, and the finally block
        // turns it back on even if the scan throws.
        refreshBtn.IsEnabled = false;
        await System.Threading.Tasks.Task.Delay(200);
        try
        {
            // The scan runs off the UI thread; the await resumes on the UI thread, which the
            // Children edits below require.
            var statuses = await System.Threading.Tasks.Task.Run(() =>
                ghostWatcher.GetCurrentStatuses());

            // Both stacks are cleared before any cards are added, so each refresh replaces the old
            // cards instead of appending to them.
            ghostTelemetryStack.Children.Clear();
            ghostBlockerStack.Children.Clear();
            int activeTelemetry = 0, activeBlockers = 0;

            foreach (var ghost in statuses)
            {
                // Sorting uses case-sensitive substring checks on the name, and anything that
                // matches none of them counts as telemetry; a name containing "Edge" is a blocker,
                // while one containing "Blocker" with a capital B is not.
                bool isBlocker = ghost.Name.Contains("Game Bar") || ghost.Name.Contains("Edge")
                             || ghost.Name.Contains("App Installer") || ghost.Name.Contains("Widgets")
                             || ghost.Name.Contains("blocker");
                if (isBlocker) activeBlockers++; else activeTelemetry++;

                var card = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(17, 17, 22)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(28, 28, 35)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(14, 12, 14, 12),
                    Margin = new Thickness(0, 0, 0, 8)
                };

                var sp = new StackPanel();
                var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
                nameRow.Children.Add(new TextBlock
                {
                    Text = "◇",
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Color.FromRgb(113, 113, 122)),
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                nameRow.Children.Add(new TextBlock
                {
                    Text = ghost.Name,
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.White,
                    VerticalAlignment = VerticalAlignment.Center
                });
                sp.Children.Add(nameRow);
                sp.Children.Add(new TextBlock
                {
                    Text = ghost.Cmd,
                    FontSize = 11,
                    FontFamily = new FontFamily("Consolas"),
                    Foreground = new SolidColorBrush(Color.FromRgb(96, 96, 110)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 3, 0, 2)
                });
                // Folder, CPU and memory are shown exactly as the watcher formats them.
                sp.Children.Add(new TextBlock
                {
                    Text = $"📁 {ghost.Folder}  💻 {ghost.Cpu}  🧠 {ghost.Mem}",
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.FromRgb(82, 82, 91))
                });
                card.Child = sp;

                if (isBlocker) ghostBlockerStack.Children.Add(card);
                else ghostTelemetryStack.Children.Add(card);
            }

            // The placeholder goes in only when the list got no cards, so a list is never left
            // blank.
            if (activeTelemetry == 0)
            {
                ghostTelemetryStack.Children.Add(new TextBlock
                {
                    Text = "✓ No active telemetry scanners running.",
                    Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153)),
                    FontSize = 12
                });
            }
            if (activeBlockers == 0)
            {
                ghostBlockerStack.Children.Add(new TextBlock
                {
                    Text = "✓ No active background apps detected.",
                    Foreground = new SolidColorBrush(Color.FromRgb(96, 165, 250)),
                    FontSize = 12
                });
            }

            // With 3 telemetry entries the label reads "3 active" in red; with 0 it reads "all
            // clear" in green.
            telCountText.Text = activeTelemetry > 0 ? $"{activeTelemetry} active" : "all clear";
            telCountText.Foreground = activeTelemetry > 0
                ? new SolidColorBrush(Color.FromRgb(248, 113, 113))
                : new SolidColorBrush(Color.FromRgb(52, 211, 153));

            blkCountText.Text = activeBlockers > 0 ? $"{activeBlockers} active" : "none";
            blkCountText.Foreground = activeBlockers > 0
                ? new SolidColorBrush(Color.FromRgb(251, 191, 36))
                : new SolidColorBrush(Color.FromRgb(52, 211, 153));

            // The notification reports both counts, including zeros.
            ShowNotification($"{activeTelemetry} telemetry scanners, {activeBlockers} blockers detected.");
        }
        finally { refreshBtn.IsEnabled = true; }
    }

    private void RefreshGhostAppsNow_Click(object sender, RoutedEventArgs e)
    {
        ghostWatcher.Refresh();
        ghostWatcher.KillTelemetryNow();
        // Calling the async handler without awaiting it lets this method return once the handler
        // reaches its first await; the scan and redraw finish later on the UI thread.
        refreshBtn_Click(sender, e);
    }
}
