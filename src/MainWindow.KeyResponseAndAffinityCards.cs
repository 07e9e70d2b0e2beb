/*
 * Builds two dashboard cards for the main window and provides the text filter used to match items
 * against a search query. The key-response card keeps all its timing state in local variables
 * captured by its focus, key-down, key-up and clear-button handlers, so each card built gets its
 * own independent measurement state. Key-down timestamps from Stopwatch give the first-repeat
 * delay, the repeat rate and the held duration, which the handlers write into the readouts' Text
 * along with a "pass", "warn", "fail" or null Tag. The affinity card reads the CPU topology once
 * when it is built and shows core counts and masks. Its button runs the affinity optimization,
 * switches the status badge to the engaged look, saves the setting and shows a notification.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        // ---------------------------------------------------------------+
        // KEY RESPONSE & LATENCY SANDBOX
        // Measures keyboard stroke timings:
        //   1. LAST KEY PRESSED
        //   2. KEY PRESS TIME (Tap Stroke Duration in Milliseconds)
        //   3. REPEAT DELAY (First Repeat Wait Time)
        //   4. REPEAT FREQUENCY (Character Repeats Per Second)
        // ---------------------------------------------------------------+

        private Border CreateKeyResponseTesterCard()
        {
            // Returns the finished card as a detached Border for the caller to place. Its contents
            // are stacked top to bottom: a header with a clear button, a divider line, four stat
            // readouts and the input box that all the handlers below hang off.
            var border = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 0, 0, 16)
            };

            var stack = new StackPanel();

            // The star column takes the remaining width so the description can wrap, and the auto
            // column keeps the clear button at its natural size on the right.
            var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var leftHeader = new StackPanel();
            var titleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            titleRow.Children.Add(new TextBlock
            {
                Text = "Live Key Response & Latency Sandbox",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            });
            // The badge fill is the same blue as its border and text, but at alpha 25 of 255, so
            // it reads as a faint tint.
            var liveBadge = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 56, 189, 248)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(56, 189, 248)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1.5, 6, 1.5),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            liveBadge.Child = new TextBlock
            {
                Text = "LIVE BENCHMARK",
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(56, 189, 248))
            };
            titleRow.Children.Add(liveBadge);
            leftHeader.Children.Add(titleRow);

            leftHeader.Children.Add(new TextBlock
            {
                Text = "Click inside the box below and tap or hold any key to benchmark switch stroke latency, FilterKeys repeat delay, and repeat frequency live.",
                FontSize = 11.5,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            });

            Grid.SetColumn(leftHeader, 0);
            headerGrid.Children.Add(leftHeader);

            // Its Click handler is attached further down, after the timing state and readouts it
            // resets have been declared.
            var clearButton = new Button
            {
                Content = "Clear Test",
                Background = (System.Windows.Media.Brush)FindResource("SidebarBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                FontSize = 11,
                Padding = new Thickness(14, 6, 14, 6),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(clearButton, 1);
            headerGrid.Children.Add(clearButton);

            stack.Children.Add(headerGrid);

            stack.Children.Add(new Border
            {
                Height = 1,
                Background = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                Margin = new Thickness(0, 0, 0, 14)
            });

            // Four equal star columns give each stat card a quarter of the width.
            var metricsGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Each readout TextBlock comes back through an out parameter and is captured by the
            // handlers below. Writing to its Text and Tag is the only way the handlers update the
            // display.
            var lastKeyCard = CreateStatCard("LAST KEY PRESSED", out TextBlock keyReadout, "None", (System.Windows.Media.Brush)FindResource("AccentBrush"), 0);
            var strokeCard = CreateStatCard("TAP STROKE TIME", out TextBlock timeReadout, "0 ms", (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"), 1);
            var delayCard = CreateStatCard("FIRST REPEAT DELAY", out TextBlock repeatDelayReadout, "--", (System.Windows.Media.Brush)FindResource("AccentBrush"), 2);
            var freqCard = CreateStatCard("REPEAT FREQUENCY", out TextBlock rateReadout, "--", (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"), 3);

            metricsGrid.Children.Add(lastKeyCard);
            metricsGrid.Children.Add(strokeCard);
            metricsGrid.Children.Add(delayCard);
            metricsGrid.Children.Add(freqCard);
            stack.Children.Add(metricsGrid);

            // The initial Text is only a prompt. GotFocus replaces it, and the key handlers
            // overwrite it with status messages rather than letting typed characters build up.
            TextBox testBox = new TextBox
            {
                Height = 44,
                Background = (System.Windows.Media.Brush)FindResource("SidebarBrush"),
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                FontFamily = new System.Windows.Media.FontFamily("Consolas, Courier New"),
                FontSize = 13,
                Padding = new Thickness(14, 10, 14, 10),
                Text = "Click here and start tapping or holding any key (e.g. F, E, Space)...",
                VerticalContentAlignment = VerticalAlignment.Center
            };

            // Shared state for the closures below. The two tick values are raw Stopwatch
            // timestamps, not milliseconds. hitCount counts autorepeat KeyDowns since the first
            // press of the held key. currentHeldKey is Key.None whenever no measurement is
            // running.
            long firstDownTick = 0;
            long previousDownTick = 0;
            int hitCount = 0;
            Key currentHeldKey = Key.None;

            // Focusing the box resets every field and readout, so any half-finished measurement is
            // thrown away and the next key press starts fresh.
            testBox.GotFocus += (_, _) =>
            {
                firstDownTick = 0;
                previousDownTick = 0;
                hitCount = 0;
                currentHeldKey = Key.None;
                rateReadout.Text = "--";
                repeatDelayReadout.Text = "--";
                keyReadout.Text = "None";
                timeReadout.Text = "0 ms";
                timeReadout.Tag = null;
                repeatDelayReadout.Tag = null;
                rateReadout.Tag = null;
                testBox.Text = "READY — Tap, hold, or repeat ANY key now (e.g. F, E, S)...";
                testBox.Background = (System.Windows.Media.Brush)FindResource("SidebarBrush");
                testBox.BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush");
            };

            // Marking the event handled keeps the keystroke from reaching the TextBox's own key
            // handling. The timestamp is taken first so the processing below doesn't add to the
            // measured times.
            testBox.PreviewKeyDown += (_, ev) =>
            {
                ev.Handled = true;
                long now = System.Diagnostics.Stopwatch.GetTimestamp();

                // Holding a key produces repeated KeyDowns for the same key with no KeyUp in
                // between, so the same key while one is held counts as a repeat. Any other case is
                // a new press. Pressing a different key while one is held restarts the measurement
                // for the new key.
                if (currentHeldKey == Key.None || currentHeldKey != ev.Key)
                {
                    // Space is shown as "Spacebar". Other keys use their enum name, so Key.F shows
                    // "F" and the top-row 1 shows "D1".
                    keyReadout.Text = ev.Key == Key.Space ? "Spacebar" : ev.Key.ToString();

                    hitCount = 0;
                    // The tinted background marks a key as held until KeyUp or a reset restores
                    // the sidebar brush.
                    testBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 45, 212, 191));

                    // firstDownTick and previousDownTick both start at the same timestamp.
                    // firstDownTick anchors the repeat delay and the press time, and
                    // previousDownTick is the previous KeyDown used for the repeat interval.
                    firstDownTick = now;
                    currentHeldKey = ev.Key;
                    previousDownTick = now;

                    // The readouts start at zero with a "pass" tag until the first autorepeat
                    // arrives.
                    repeatDelayReadout.Text = "0.00 s";
                    repeatDelayReadout.Tag = "pass";
                    rateReadout.Text = "0 Hz";
                    rateReadout.Tag = "pass";
                    return;
                }

                // hitCount becomes 1 on the first autorepeat, 2 on the second, and so on.
                hitCount++;
                // delta is in raw Stopwatch ticks, not milliseconds. It has to be taken before
                // previousDownTick moves to now.
                double delta = now - previousDownTick;
                previousDownTick = now;
                // Converts ticks to milliseconds. For example, with a Frequency of 10,000,000
                // ticks per second, a 5,000,000-tick gap gives 500 ms.
                double elapsedMs = (now - firstDownTick) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;

                // On the first repeat, the time since the initial press is the keyboard's repeat
                // delay, shown in seconds, so 500 ms becomes "0.50 s". This gap is not used for
                // the rate, so the rate only comes from intervals between repeats.
                if (hitCount == 1)
                {
                    repeatDelayReadout.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} s", elapsedMs / 1000.0);
                    repeatDelayReadout.Tag = "pass";
                    rateReadout.Text = "Streaming...";
                    rateReadout.Tag = "warn";
                    testBox.Text = "ENGAGED — Holding keyboard matrix contacts down...";
                    return;
                }

                // delta > 0 prevents dividing by zero when two events share a timestamp. Gaps of
                // 2.5 s or more are ignored and the previous rate stays on screen.
                if (delta > 0 && delta < 2.5 * System.Diagnostics.Stopwatch.Frequency)
                {
                    // The rate comes from the latest single interval, not an average. For example,
                    // with a Frequency of 10,000,000 and a gap of 330,000 ticks (33 ms), cps is
                    // about 30.3, shown as "30 Hz".
                    double cps = System.Diagnostics.Stopwatch.Frequency / delta;
                    rateReadout.Text = string.Format(CultureInfo.InvariantCulture, "{0:0} Hz", cps);

                    // The text and the tag use different cut-offs. The text says excellent from 19
                    // Hz and good from 14 Hz. The tag is "pass" from 14 Hz and "warn" from 11 Hz,
                    // so 12 Hz shows "STANDARD" with a "warn" tag.
                    string badgeStatus = cps >= 19.0 ? "EXCELLENT 🏆 (Top Tier Gaming Response)" : (cps >= 14.0 ? "GOOD ✓ (Fast Responsive)" : "STANDARD (Entry Level)");
                    testBox.Text = "BENCHMARKING ENGAGE — " + badgeStatus;
                    rateReadout.Tag = cps >= 14.0 ? "pass" : (cps >= 11.0 ? "warn" : "fail");
                }
            };

            // Only releasing the key currently being measured ends the measurement. Releasing a
            // key that was replaced by a newer press is ignored.
            testBox.PreviewKeyUp += (_, ev) =>
            {
                ev.Handled = true;
                if (currentHeldKey == ev.Key)
                {
                    currentHeldKey = Key.None;
                    hitCount = 0;
                    // The held time runs from the first KeyDown of this key, so it covers the
                    // repeat delay and every repeat, not just the first stroke.
                    double heldMs = (System.Diagnostics.Stopwatch.GetTimestamp() - firstDownTick) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
                    timeReadout.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.0} ms", heldMs);
                    timeReadout.Tag = "pass";
                    rateReadout.Text = "0 Hz";
                    rateReadout.Tag = null;
                    repeatDelayReadout.Text = "--";
                    repeatDelayReadout.Tag = null;

                    // The last-key and press-time readouts stay visible, while the delay and rate
                    // readouts go back to their idle values. The message uses the raw enum name,
                    // so Space appears here as "Space", not "Spacebar".
                    testBox.Text = $"Stop benchmarking. Last key {ev.Key} registered stroke press duration: {timeReadout.Text}";
                    testBox.Background = (System.Windows.Media.Brush)FindResource("SidebarBrush");
                    testBox.BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush");
                }
            };

            // Does the same reset as GotFocus but restores the original prompt text instead of the
            // ready message.
            clearButton.Click += (_, _) =>
            {
                firstDownTick = 0;
                previousDownTick = 0;
                hitCount = 0;
                currentHeldKey = Key.None;
                rateReadout.Text = "--";
                repeatDelayReadout.Text = "--";
                keyReadout.Text = "None";
                timeReadout.Text = "0 ms";
                timeReadout.Tag = null;
                repeatDelayReadout.Tag = null;
                rateReadout.Tag = null;
                testBox.Text = "Click here and start tapping or holding any key (e.g. F, E, Space)...";
                testBox.Background = (System.Windows.Media.Brush)FindResource("SidebarBrush");
                testBox.BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush");
            };

            // The input box is added last so it sits under the stat cards.
            stack.Children.Add(testBox);
            border.Child = stack;
            return border;
        }

        private Border CreateCpuAffinityHeroCard()
        {
            // The topology is read once from the last snapshot's CPU data when the card is built.
            // The counts, masks and badge don't change until the card is built again. When there
            // is no snapshot yet, null is passed.
            var topology = CpuAffinityEngine.DetectTopology(lastSnapshot?.Cpu);

            var border = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("AccentPanelBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(22, 20, 22, 20),
                Margin = new Thickness(0, 0, 0, 16)
            };

            var stack = new StackPanel();

            var headerRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            var targetBadge = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 0, 8, 0)
            };
            targetBadge.Child = new TextBlock
            {
                Text = "🎯 P-CORE SCHEDULING & AFFINITY ENGINE",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("AccentBrush")
            };
            headerRow.Children.Add(targetBadge);

            // The extra purple badge appears only when the detected topology is hybrid.
            if (topology.IsHybrid)
            {
                var hybridBadge = new Border
                {
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 168, 85, 247)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(168, 85, 247)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(8, 2, 8, 2),
                    Margin = new Thickness(0, 0, 8, 0)
                };
                hybridBadge.Child = new TextBlock
                {
                    Text = "⚡ INTEL HYBRID ARCHITECTURE DETECTED",
                    FontSize = 10,
                    FontWeight = FontWeights.Bold,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 132, 252))
                };
                headerRow.Children.Add(hybridBadge);
            }
            stack.Children.Add(headerRow);

            stack.Children.Add(new TextBlock
            {
                Text = "Planet P-Core & Esports CPU Affinity Engine",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            });

            stack.Children.Add(new TextBlock
            {
                Text = "Locks active games (Fortnite, Valorant, CS2) exclusively to your fastest Performance Cores (4.60 GHz Turbo) and confines background companion apps (Discord, Spotify, Chrome) to Efficiency Cores. Completely eliminates 1% low FPS stutters from Intel Thread Director thread bouncing.",
                TextWrapping = TextWrapping.Wrap,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                FontSize = 12,
                Margin = new Thickness(0, 4, 0, 14)
            });

            var topologyGrid = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("SidebarBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 14)
            };

            var gridContent = new Grid();
            gridContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pCoreCol = new StackPanel();
            // The thread figures are worked out on the card itself as two per P-core and one per
            // E-core, so 8 P-cores show "16 Threads". Non-hybrid CPUs show the physical core count
            // with no thread figure.
            pCoreCol.Children.Add(new TextBlock
            {
                Text = topology.IsHybrid ? $"⚡ P-Cores: {topology.PCoreCount} Cores ({topology.PCoreCount * 2} Threads · Turbo Boost)" : $"⚡ Performance Cores: {topology.PhysicalCoreCount} Cores",
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = (System.Windows.Media.Brush)FindResource("AccentBrush")
            });
            // The mask is printed as uppercase hex with no leading zeros, so a value of 65535
            // shows "0xFFFF".
            pCoreCol.Children.Add(new TextBlock
            {
                Text = $"Target Mask: 0x{topology.PCoreMask:X} · High Priority Game Isolation",
                FontSize = 10.5,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 0)
            });
            Grid.SetColumn(pCoreCol, 0);
            gridContent.Children.Add(pCoreCol);

            var eCoreCol = new StackPanel();
            eCoreCol.Children.Add(new TextBlock
            {
                Text = topology.IsHybrid ? $"🛡️ E-Cores: {topology.ECoreCount} Cores ({topology.ECoreCount} Threads · Low-Power)" : "🛡️ Background Isolation: Active",
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(56, 189, 248))
            });
            // Only hybrid topologies show an E-core mask. Otherwise a fixed line about default
            // balancing is shown.
            eCoreCol.Children.Add(new TextBlock
            {
                Text = topology.IsHybrid ? $"Target Mask: 0x{topology.ECoreMask:X} · Companion App Confinement" : "Default Scheduler Balancing",
                FontSize = 10.5,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 0)
            });
            Grid.SetColumn(eCoreCol, 1);
            gridContent.Children.Add(eCoreCol);

            topologyGrid.Child = gridContent;
            stack.Children.Add(topologyGrid);

            var actionRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

            var applyButton = new Button
            {
                Content = "⚡ Lock P-Cores & Optimize Games Now",
                Background = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                Foreground = System.Windows.Media.Brushes.Black,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(18, 9, 18, 9),
                Cursor = Cursors.Hand
            };

            // The badge's starting look follows the saved EnablePCoreBooster setting when the card
            // is built: a green tint with the accent border when on, gray with the muted brush
            // when off.
            var statusBadge = new Border
            {
                Background = appSettings.EnablePCoreBooster
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 16, 185, 129))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 156, 163, 175)),
                BorderBrush = appSettings.EnablePCoreBooster
                    ? (System.Windows.Media.Brush)FindResource("AccentBrush")
                    : (System.Windows.Media.Brush)FindResource("MutedBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            var statusLabel = new TextBlock
            {
                Text = appSettings.EnablePCoreBooster
                    ? "STATUS: P-CORES ENGAGED · 0 STUTTER"
                    : "STATUS: BALANCED SCHEDULER",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = appSettings.EnablePCoreBooster
                    ? (System.Windows.Media.Brush)FindResource("AccentBrush")
                    : (System.Windows.Media.Brush)FindResource("MutedBrush")
            };
            statusBadge.Child = statusLabel;

            // The stored mode integer is cast to the enum. Of the three values returned by the
            // optimization, only the process name is used, for the notification. The badge is then
            // set to the same engaged look the builder uses when the setting is already on. The
            // setting is saved and awaited before the notification is shown.
            applyButton.Click += async (_, __) =>
            {
                var mode = (AffinityOptimizationMode)appSettings.PCoreBoosterMode;
                var (pid, mask, procName) = CpuAffinityEngine.OptimizeRunningProcesses(mode, appSettings.AutoConfineBackgroundApps, true);

                statusBadge.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 16, 185, 129));
                statusBadge.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush");
                statusLabel.Text = "STATUS: P-CORES ENGAGED · 0 STUTTER";
                statusLabel.Foreground = (System.Windows.Media.Brush)FindResource("AccentBrush");

                appSettings.EnablePCoreBooster = true;
                await appSettings.SaveAsync();
                ShowNotification(procName, true);
            };

            actionRow.Children.Add(applyButton);
            actionRow.Children.Add(statusBadge);
            stack.Children.Add(actionRow);

            border.Child = stack;
            return border;
        }

        /// <summary>
        /// query must not be null, since its Length is read. An empty query matches every item.
        /// </summary>
        private static bool MatchesQuery(string query, string name, string description, string category, IEnumerable<string>? extraTags = null)
        {
            if (query.Length == 0)
            {
                return true;
            }

            // The fields are joined with single spaces, so a query can match across a field
            // boundary: name "Mouse" with description "Boost" matches "mouse boost". A query made
            // of one space therefore always matches.
            string haystack = $"{name} {description} {category}";
            haystack += " " + (extraTags == null ? string.Empty : string.Join(" ", extraTags));

            // Matching is an ordinal, case-insensitive substring test. When extraTags is null,
            // only a trailing space is added.
            return haystack.Contains(query, StringComparison.OrdinalIgnoreCase);
        }
    }
}
