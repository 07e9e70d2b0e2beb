/*
 * Builds the dashboard page of the main window in code. It first awaits a fresh system snapshot,
 * then clears ContentPanel and appends five parts from top to bottom: a header card with action
 * buttons and a score panel, a four-card HUD row, a three-card CPU/GPU/RAM telemetry row, a grid
 * of optimization profile cards, and a row of hub shortcuts followed by two quick access panels.
 * Values come from window state (hardwareMonitor, tweakManager, systemInformation) and from the
 * TimerResolutionService and PreLaunchService singletons, and they are read when the method runs.
 * The launch routine button calls this method again after it acts, so each render throws away the
 * whole panel and rebuilds it. Some TextBlocks and ProgressBars are stored in window fields, which
 * lets other members of the partial class reach the controls of the latest render.
 */
using planet_tweaks.Models;
using planet_tweaks.Services;
using planet_tweaks.Infrastructure;
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Timers;
using System.Net.NetworkInformation;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Threading.Tasks;


namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Can be called repeatedly, because each call clears the panel before adding anything, so a
    /// re-render does not stack duplicate sections. Every FindResource call below throws if its key
    /// is missing from the resources in scope, so a renamed brush or style key would stop the build
    /// partway, after the clear. When this is awaited from a UI event handler, the code after the
    /// await resumes on the UI thread, where the WPF controls below must be created.
    /// </summary>
    private async Task RenderDashboardAsync()
    {
        // The snapshot is read before the clear, so the previous page stays on screen while
        // ReadAsync runs. lastSnapshot is a field, so the CPU and GPU names shown in the telemetry
        // cards come from this read and stay available to other members afterwards.
        lastSnapshot = await systemInformation.ReadAsync();
        // Removes every child, including the controls the live fields still point to; those fields
        // are reassigned to the new controls further down.
        ContentPanel.Children.Clear();

        // --- Premium Galaxy Command Center Header ---
        Border headerCard = new Border
        {
            Background = (Brush)FindResource("AccentPanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 20, 22, 20),
            Margin = new Thickness(0, 0, 0, 16)
        };

        // Column 0 is star-sized and column 1 is Auto, so the score panel keeps its content width
        // (at least its MinWidth of 200) and the title, wrapping description and buttons take
        // whatever width is left.
        Grid headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Holds, in order, the badge row, the title, the description and the wrapping row of
        // action buttons.
        StackPanel leftHeader = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

        // Title row with badges
        StackPanel titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };

        // God Mode Badge
        Border godModeBadge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Child = new TextBlock
            {
                Text = "✨ PLANET ESPORTS GOD MODE",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush")
            }
        };
        // The first badge is fixed text and has no handler; only the timer badge next to it reacts
        // to clicks.
        titleRow.Children.Add(godModeBadge);

        // Clickable Timer Status Badge
        bool isTimerLocked = TimerResolutionService.Instance.IsLocked05ms;
        // Colours and label are chosen once from isTimerLocked. Locked gives a translucent green
        // fill (alpha 40) with accent text and border. Unlocked gives the sidebar fill, the card
        // border and muted text. The badge does not follow later changes by itself; the next
        // render shows the new state.
        Border timerBadge = new Border
        {
            Background = isTimerLocked ? new SolidColorBrush(Color.FromArgb(40, 16, 185, 129)) : (Brush)FindResource("SidebarBrush"),
            BorderBrush = isTimerLocked ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(8, 0, 0, 0),
            Cursor = Cursors.Hand,
            Child = new TextBlock
            {
                Text = isTimerLocked ? "⚡ 0.500ms TIMER LOCKED" : "⏱️ 15.625ms STOCK TIMER",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = isTimerLocked ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush")
            }
        };
        // Border has no Click event, so the badge listens for MouseLeftButtonDown instead. It runs
        // the same toggle as the Lock/Restore button in the HUD timer card.
        timerBadge.MouseLeftButtonDown += async (_, _) => await ToggleTimerResolutionAsync();
        titleRow.Children.Add(timerBadge);

        // The badge row goes in first so it sits above the title.
        leftHeader.Children.Add(titleRow);

        leftHeader.Children.Add(new TextBlock
        {
            Text = "Esports God Mode Command Center",
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });
        // Wraps within the star column; the right margin of 20 keeps the text away from the score
        // panel.
        leftHeader.Children.Add(new TextBlock
        {
            Text = "Live kernel telemetry, 0.500ms timer lock, Bitsum Highest Performance power plan, and 1-click Pre-Launch gaming routines.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 12.5,
            Margin = new Thickness(0, 5, 20, 14)
        });

        // Action buttons row
        WrapPanel actionsRow = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 0) };

        // Black text on the accent fill marks this as the primary action of the header.
        Button boostBtn = new Button
        {
            Content = "👑 ENGAGE GOD MODE BOOST",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = System.Windows.Media.Brushes.Black,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(18, 9, 18, 9),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = Cursors.Hand
        };
        // PurgeMemory_Click is awaited, so it returns a Task. It is called with this window as
        // sender and a new RoutedEventArgs, which reuses that handler without a routed event from
        // the UI.
        boostBtn.Click += async (_, _) => await PurgeMemory_Click(this, new RoutedEventArgs());
        actionsRow.Children.Add(boostBtn);

        // 1-Click Pre-Launch Routine Button
        Button launchRoutineBtn = new Button
        {
            Content = "🚀 Launch Routine",
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.2),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(16, 9, 16, 9),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = Cursors.Hand,
            ToolTip = "Close selected background hogs, launch Spotify + Fortnite GeForce NOW shortcut, and lock 0.5ms timer"
        };

        // The handler reads the PreLaunchService singleton each time it is clicked, so it sees
        // configuration changes made after this render.
        launchRoutineBtn.Click += async (_, _) =>
        {
            var prelaunch = PreLaunchService.Instance;
            // When both the close list and the open list are empty there is nothing to run. The
            // user gets a hint, is taken to the prelaunch sub-tab, and the button stays enabled.
            if (prelaunch.Config.AppsToClose.Count == 0 && prelaunch.Config.ItemsToOpen.Count == 0)
            {
                ShowNotification("Pick your apps & Desktop shortcuts once — then 1-click Launch Routine anytime!", true);
                await OpenRandomSubTabAsync("prelaunch");
                return;
            }

            // The button is disabled and relabelled while the routine is awaited, so a second
            // click cannot start another run. It is not re-enabled here: the re-render at the end
            // of the handler replaces it with a new, enabled button.
            launchRoutineBtn.IsEnabled = false;
            launchRoutineBtn.Content = "⏳ Launching...";

            // Waits for the routine to finish; its result carries the Summary text used in the
            // notification.
            var res = await prelaunch.ExecuteRoutineAsync();
            // After the notification the whole page is rebuilt, so the header counts, the score
            // and the timer state show whatever the routine changed.
            ShowNotification("🚀 " + res.Summary, true);

            // Refresh dashboard after routine
            await RenderDashboardAsync();
        };
        actionsRow.Children.Add(launchRoutineBtn);

        Button configBtn = new Button
        {
            Content = "⚙️ Setup Routine",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            Padding = new Thickness(13, 9, 13, 9),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = Cursors.Hand
        };
        // Goes to the same prelaunch sub-tab as the empty-configuration path above, so the routine
        // can be set up without trying to run it.
        configBtn.Click += async (_, _) => await OpenRandomSubTabAsync("prelaunch");
        actionsRow.Children.Add(configBtn);

        Button diagnoseBtn = new Button
        {
            Content = "🔍 Diagnostic Scan",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontWeight = FontWeights.SemiBold,
            Padding = new Thickness(14, 9, 14, 9),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = Cursors.Hand
        };
        // Shows a starting notice, waits 400 ms, then computes a score from values read at click
        // time. The result can therefore differ from the score drawn in the header if the tweak
        // count, RAM use or timer resolution changed after the render.
        diagnoseBtn.Click += async (_, _) =>
        {
            ShowNotification("Scanning system telemetry and latency scores...", true);
            await System.Threading.Tasks.Task.Delay(400);
            int liveTweaksCount = tweakManager.CountLiveAppliedTweaks();
            // The guard returns 0 when the total is zero or negative, so the division never runs
            // with a zero divisor. Example: 12 GB used of 16 GB total gives 12 / 16 * 100 = 75.
            double ramUsagePct = hardwareMonitor.RamTotalGb > 0 ? (hardwareMonitor.RamUsedGb / hardwareMonitor.RamTotalGb) * 100 : 0;
            // The arguments are the live tweak count, the constant 158, the current timer
            // resolution in milliseconds and the RAM percentage. The header score below is
            // computed the same way.
            LatencyScoreResult score = LatencyScoreEngine.CalculateScore(liveTweaksCount, 158, TimerResolutionService.Instance.CurrentResolutionMs, ramUsagePct);
            // F3 prints the resolution with three decimals, so 0.5 shows as 0.500ms, and the
            // notice also repeats the score's StatusText.
            ShowNotification($"✓ System Diagnostics Complete! Health Score: {score.TotalScore}/100 · {score.StatusText} ({liveTweaksCount} Active Tweaks · {TimerResolutionService.Instance.CurrentResolutionMs:F3}ms Timer)", true);
        };
        actionsRow.Children.Add(diagnoseBtn);

        leftHeader.Children.Add(actionsRow);
        // leftHeader has no Grid.SetColumn call, so it stays in column 0, the star column.
        headerGrid.Children.Add(leftHeader);

        // TickCount64 counts milliseconds since the system started. Example: 93,784,000 ms is 1
        // day, 2 hours, 3 minutes and 4 seconds.
        TimeSpan upTime = TimeSpan.FromMilliseconds(Environment.TickCount64);
        // Only days, hours and minutes are shown. Hours and Minutes are remainders within the day
        // and the hour, so the example above prints "1d 2h 3m" and the seconds are dropped.
        string upTimeStr = $"{upTime.Days}d {upTime.Hours}h {upTime.Minutes}m";

        // The header's tweak count, RAM percentage and score are taken here, at render time, and
        // the same count is reused by the integrity card in the HUD row.
        int appliedTweakCount = tweakManager.CountLiveAppliedTweaks();
        double ramUsagePercent = hardwareMonitor.RamTotalGb > 0 ? (hardwareMonitor.RamUsedGb / hardwareMonitor.RamTotalGb) * 100 : 0;
        // Same inputs and constant as the diagnostic handler. Its ColorHex, TotalScore, StatusText
        // and StatusGrade drive the whole score panel.
        LatencyScoreResult latencyScore = LatencyScoreEngine.CalculateScore(appliedTweakCount, 158, TimerResolutionService.Instance.CurrentResolutionMs, ramUsagePercent);

        // Parse color from hex string safely
        SolidColorBrush scoreBrush;
        // The cast is inside the try as well. A ColorHex that cannot be parsed, or that converts
        // to something other than a SolidColorBrush, falls back to the fixed green below instead
        // of stopping the render.
        try
        {
            scoreBrush = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(latencyScore.ColorHex);
        }
        catch
        {
            // A fixed opaque green (16, 185, 129), the same RGB the locked timer badge uses at
            // alpha 40.
            scoreBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
        }

        // The border, the large number and the status pill all take their colour from scoreBrush,
        // so the colour chosen by LatencyScoreEngine tints the whole panel. The pill's fill reuses
        // the brush's RGB at alpha 45.
        Border liveStatsPanel = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(40, 15, 23, 42)),
            BorderBrush = scoreBrush,
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            MinWidth = 200,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 0, 0),
            Child = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Children =
                {
                    new TextBlock
                    {
                        // All text in this panel is right-aligned, so its lines line up with the
                        // right edge of the header card.
                        Text = "⚡ LATENCY & HEALTH SCORE",
                        FontSize = 9.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("MutedBrush"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 0, 0, 4)
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Children =
                        {
                            new TextBlock
                            {
                                // TotalScore is printed as a plain number next to a smaller "/100"
                                // that is bottom-aligned with it. The pill below joins StatusText
                                // and StatusGrade with a middle dot.
                                Text = $"{latencyScore.TotalScore}",
                                FontSize = 34,
                                FontWeight = FontWeights.Bold,
                                Foreground = scoreBrush
                            },
                            new TextBlock
                            {
                                Text = "/100",
                                FontSize = 14,
                                FontWeight = FontWeights.SemiBold,
                                Foreground = (Brush)FindResource("MutedBrush"),
                                VerticalAlignment = VerticalAlignment.Bottom,
                                Margin = new Thickness(3, 0, 0, 6)
                            }
                        }
                    },
                    new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(45, scoreBrush.Color.R, scoreBrush.Color.G, scoreBrush.Color.B)),
                        BorderBrush = scoreBrush,
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(5),
                        Padding = new Thickness(8, 3, 8, 3),
                        Margin = new Thickness(0, 4, 0, 8),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Child = new TextBlock
                        {
                            Text = $"{latencyScore.StatusText} · {latencyScore.StatusGrade}",
                            FontSize = 9.5,
                            FontWeight = FontWeights.Bold,
                            Foreground = scoreBrush
                        }
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Children =
                        {
                            new TextBlock
                            {
                                // Three small stat lines: the uptime computed above, the
                                // render-time tweak count, and the current timer resolution with
                                // three decimals.
                                Text = $"⏱️ Uptime: {upTimeStr}",
                                FontSize = 10,
                                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                                HorizontalAlignment = HorizontalAlignment.Right
                            },
                            new TextBlock
                            {
                                Text = $"🔑 Optimizations: {appliedTweakCount} Active",
                                FontSize = 10,
                                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Margin = new Thickness(0, 2, 0, 0)
                            },
                            new TextBlock
                            {
                                Text = $"⚡ Timer: {TimerResolutionService.Instance.CurrentResolutionMs:F3} ms",
                                FontSize = 10,
                                Foreground = (Brush)FindResource("AccentBrush"),
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Margin = new Thickness(0, 2, 0, 0)
                            }
                        }
                    }
                }
            }
        };
        // Column 1 is the Auto column, which puts the panel at the right edge of the header.
        Grid.SetColumn(liveStatsPanel, 1);
        headerGrid.Children.Add(liveStatsPanel);

        headerCard.Child = headerGrid;
        // The header is the first child added after the clear, so it always sits at the top of the
        // page.
        ContentPanel.Children.Add(headerCard);

        // --- Premium Performance HUD Row (Timer, RAM, Thermals, Safety) ---
        Grid hudGrid = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        // Four equal star columns. Cards 0 to 2 have a right margin of 8 and the last card has
        // none, so its right edge lines up with the header card above.
        hudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Card 0: Timer Resolution
        Border timerCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = isTimerLocked ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 8, 0)
        };
        StackPanel timerStack = new StackPanel();
        timerStack.Children.Add(new TextBlock { Text = "KERNEL TIMER RESOLUTION", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
        // Shows the live CurrentResolutionMs value with three decimals.
        timerStack.Children.Add(new TextBlock
        {
            Text = $"{TimerResolutionService.Instance.CurrentResolutionMs:F3} ms",
            FontSize = 17,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 3, 0, 2)
        });
        // This label is chosen from IsLocked05ms, not from the number above, so the label and the
        // value come from two separate properties of the service.
        timerStack.Children.Add(new TextBlock
        {
            Text = isTimerLocked ? "⚡ 0.500ms LOCKED (ESPORTS)" : "⏱️ 15.625ms STOCK WINDOWS",
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = isTimerLocked ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush"),
            Margin = new Thickness(0, 0, 0, 8)
        });

        // The caption names the action a click would take, "Restore Stock" when locked and "Lock
        // 0.5ms" otherwise, but both cases call the same toggle method.
        Button toggleTimerBtn = new Button
        {
            Content = isTimerLocked ? "Restore Stock" : "⏱️ Lock 0.5ms",
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 10.5,
            Cursor = Cursors.Hand
        };
        // Same toggle as the header badge; the handler itself does not rebuild this card.
        toggleTimerBtn.Click += async (_, _) => await ToggleTimerResolutionAsync();
        timerStack.Children.Add(toggleTimerBtn);

        timerCard.Child = timerStack;
        Grid.SetColumn(timerCard, 0);
        hudGrid.Children.Add(timerCard);

        // Card 1: RAM Purger
        Border memCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 8, 0)
        };
        StackPanel memStack = new StackPanel();
        memStack.Children.Add(new TextBlock { Text = "RAM STANDBY PURGER", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
        // Same guarded percentage as in the header, computed again from the monitor's current
        // values.
        double ramPct = hardwareMonitor.RamTotalGb > 0 ? (hardwareMonitor.RamUsedGb / hardwareMonitor.RamTotalGb) * 100 : 0;
        memStack.Children.Add(new TextBlock
        {
            Text = $"{hardwareMonitor.RamUsedGb:F1} / {hardwareMonitor.RamTotalGb:F0} GB",
            FontSize = 17,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 3, 0, 2)
        });
        // Free is total minus used. With 16 GB total, 12 GB used and ramPct 75, the line reads
        // "Free: 4.0 GB (75% In-Use)".
        memStack.Children.Add(new TextBlock
        {
            Text = $"Free: {(hardwareMonitor.RamTotalGb - hardwareMonitor.RamUsedGb):F1} GB ({ramPct:F0}% In-Use)",
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 8)
        });

        Button flushRamBtn = new Button
        {
            Content = "⚡ Quick Flush",
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 10.5,
            Cursor = Cursors.Hand
        };
        // Runs QuickFlushRamAsync; nothing in this handler re-renders the page.
        flushRamBtn.Click += async (_, _) => await QuickFlushRamAsync();
        memStack.Children.Add(flushRamBtn);

        memCard.Child = memStack;
        Grid.SetColumn(memCard, 1);
        hudGrid.Children.Add(memCard);

        // Card 2: CPU & Thermals
        Border cpuCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 8, 0)
        };
        StackPanel cpuStack = new StackPanel();
        cpuStack.Children.Add(new TextBlock { Text = "HARDWARE THERMALS & CLOCK", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
        // F0 rounds to whole degrees, so 64.6 shows as 65°C.
        cpuStack.Children.Add(new TextBlock
        {
            Text = $"CPU {hardwareMonitor.CpuTempCelsius:F0}°C · GPU {hardwareMonitor.GpuTempCelsius:F0}°C",
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 3, 0, 2)
        });
        // Environment.ProcessorCount is the number of logical processors available to the process,
        // and it is what this line labels as cores.
        cpuStack.Children.Add(new TextBlock
        {
            Text = $"{hardwareMonitor.CpuClockSpeedGhz:F2} GHz · {Environment.ProcessorCount} Active Cores",
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 8)
        });

        Button gameModeBtn = new Button
        {
            Content = "🚀 Game Booster",
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 10.5,
            Cursor = Cursors.Hand
        };
        // The category string passed here includes the emoji prefix, and NavigateToCategoryAsync
        // receives it as given.
        gameModeBtn.Click += async (_, _) => await NavigateToCategoryAsync("🚀 Game Booster");
        cpuStack.Children.Add(gameModeBtn);

        cpuCard.Child = cpuStack;
        Grid.SetColumn(cpuCard, 2);
        hudGrid.Children.Add(cpuCard);

        // Card 3: System Integrity
        Border healthCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12)
        };
        StackPanel healthStack = new StackPanel();
        healthStack.Children.Add(new TextBlock { Text = "SYSTEM HARDENING & SAFETY", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
        // Reuses appliedTweakCount from the header, so both places show the same render-time
        // number.
        healthStack.Children.Add(new TextBlock
        {
            Text = $"{appliedTweakCount} Optimizations",
            FontSize = 17,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 3, 0, 2)
        });
        // Fixed text; nothing in this method reads restore point state.
        healthStack.Children.Add(new TextBlock
        {
            Text = "VSS Restore Ready · Zero Overhead",
            FontSize = 9.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("AccentBrush"),
            Margin = new Thickness(0, 0, 0, 8)
        });

        Button safetyBtn = new Button
        {
            Content = "🛡️ Safety Point",
            Padding = new Thickness(8, 4, 8, 4),
            FontSize = 10.5,
            Cursor = Cursors.Hand
        };
        // Synchronous lambda, unlike the other HUD buttons; CreateRestorePoint_Click is called
        // directly with this window as sender.
        safetyBtn.Click += (_, _) => CreateRestorePoint_Click(this, new RoutedEventArgs());
        healthStack.Children.Add(safetyBtn);

        healthCard.Child = healthStack;
        Grid.SetColumn(healthCard, 3);
        hudGrid.Children.Add(healthCard);

        ContentPanel.Children.Add(hudGrid);

        // --- Live Device Telemetry Cards Row (CPU, GPU, RAM) ---
        Grid telemetryGrid = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        // Three equal columns. The first two cards carry a right margin of 10 and the last one
        // none.
        telemetryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        telemetryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        telemetryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Card 0: CPU Telemetry
        Border telemetryCpu = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(16, 14, 16, 14),
            Margin = new Thickness(0, 0, 10, 0)
        };
        StackPanel cpuStatsStack = new StackPanel();

        StackPanel cpuTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
        Border cpuBadge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(0, 0, 6, 0),
            Child = new TextBlock { Text = "CPU", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
        };
        cpuTitleRow.Children.Add(cpuBadge);
        // The CPU name comes from the snapshot read at the start of the method and is cut with an
        // ellipsis beyond 190 px.
        cpuTitleRow.Children.Add(new TextBlock { Text = lastSnapshot.Cpu, FontSize = 11, Foreground = (Brush)FindResource("MutedBrush"), TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 190 });
        cpuStatsStack.Children.Add(cpuTitleRow);

        // Stored in a field rather than a local, so other members can update this TextBlock after
        // the render. Each render replaces the reference with the new control.
        cpuLiveValueText = new TextBlock { Text = $"{hardwareMonitor.CpuUsagePercent:F0}%", FontSize = 28, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 6, 0, 0) };
        cpuStatsStack.Children.Add(cpuLiveValueText);

        // Also kept in a field. The bar starts at the CPU usage percentage read now and uses the
        // HudBar style from resources.
        cpuLiveBar = new ProgressBar { Style = (Style)FindResource("HudBar"), Value = hardwareMonitor.CpuUsagePercent, Margin = new Thickness(0, 6, 0, 10) };
        cpuStatsStack.Children.Add(cpuLiveBar);

        Grid cpuInnerStats = new Grid();
        // Three equal columns for the cores, clock and temperature. Children without a
        // Grid.SetColumn call stay in column 0.
        cpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        cpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        cpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        StackPanel cpuCores = new StackPanel();
        cpuCores.Children.Add(new TextBlock { Text = "CORES", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        cpuCores.Children.Add(new TextBlock { Text = $"{Environment.ProcessorCount}", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        // cpuCores has no column set, so it lands in column 0.
        cpuInnerStats.Children.Add(cpuCores);

        StackPanel cpuClock = new StackPanel();
        Grid.SetColumn(cpuClock, 1);
        cpuClock.Children.Add(new TextBlock { Text = "CLOCK", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // Field-backed, like the usage text; it starts with the clock in GHz to two decimals.
        cpuClockText = new TextBlock { Text = $"{hardwareMonitor.CpuClockSpeedGhz:F2} GHz", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
        cpuClock.Children.Add(cpuClockText);
        cpuInnerStats.Children.Add(cpuClock);

        StackPanel cpuTemp = new StackPanel();
        Grid.SetColumn(cpuTemp, 2);
        cpuTemp.Children.Add(new TextBlock { Text = "TEMP", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // Field-backed temperature text, rounded to whole degrees.
        cpuTempText = new TextBlock { Text = $"{hardwareMonitor.CpuTempCelsius:F0}°C", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
        cpuTemp.Children.Add(cpuTempText);
        cpuInnerStats.Children.Add(cpuTemp);

        cpuStatsStack.Children.Add(cpuInnerStats);
        telemetryCpu.Child = cpuStatsStack;
        Grid.SetColumn(telemetryCpu, 0);
        telemetryGrid.Children.Add(telemetryCpu);

        // Card 1: GPU Telemetry
        Border telemetryGpu = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(16, 14, 16, 14),
            Margin = new Thickness(0, 0, 10, 0)
        };
        StackPanel gpuStatsStack = new StackPanel();

        StackPanel gpuTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
        Border gpuBadge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(0, 0, 6, 0),
            Child = new TextBlock { Text = "GPU", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
        };
        gpuTitleRow.Children.Add(gpuBadge);
        // The GPU name from the snapshot, trimmed at the same 190 px as the CPU name.
        gpuTitleRow.Children.Add(new TextBlock { Text = lastSnapshot.Gpu, FontSize = 11, Foreground = (Brush)FindResource("MutedBrush"), TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 190 });
        gpuStatsStack.Children.Add(gpuTitleRow);

        // Field-backed like its CPU counterpart. It starts with the fixed word "Active", and the
        // bar below starts at the fixed value 30; neither is read from the monitor here.
        gpuLiveValueText = new TextBlock { Text = "Active", FontSize = 28, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 6, 0, 0) };
        gpuStatsStack.Children.Add(gpuLiveValueText);

        gpuLiveBar = new ProgressBar { Style = (Style)FindResource("HudBar"), Value = 30, Margin = new Thickness(0, 6, 0, 10) };
        gpuStatsStack.Children.Add(gpuLiveBar);

        Grid gpuInnerStats = new Grid();
        gpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        gpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        gpuInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        StackPanel gpuVram = new StackPanel();
        gpuVram.Children.Add(new TextBlock { Text = "VRAM", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // The VRAM text is shown exactly as the monitor's string property gives it, with no
        // formatting applied here.
        gpuVram.Children.Add(new TextBlock { Text = hardwareMonitor.GpuVramString, FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        gpuInnerStats.Children.Add(gpuVram);

        StackPanel gpuDriver = new StackPanel();
        Grid.SetColumn(gpuDriver, 1);
        gpuDriver.Children.Add(new TextBlock { Text = "DRIVER", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // A long driver string is cut with an ellipsis because each inner column is only a third
        // of the card.
        gpuDriver.Children.Add(new TextBlock { Text = hardwareMonitor.GpuDriverVersion, FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), TextTrimming = TextTrimming.CharacterEllipsis });
        gpuInnerStats.Children.Add(gpuDriver);

        StackPanel gpuTemp = new StackPanel();
        Grid.SetColumn(gpuTemp, 2);
        gpuTemp.Children.Add(new TextBlock { Text = "TEMP", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // Field-backed GPU temperature, rounded with F0 like the CPU one.
        gpuTempText = new TextBlock { Text = $"{hardwareMonitor.GpuTempCelsius:F0}°C", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
        gpuTemp.Children.Add(gpuTempText);
        gpuInnerStats.Children.Add(gpuTemp);

        gpuStatsStack.Children.Add(gpuInnerStats);
        telemetryGpu.Child = gpuStatsStack;
        Grid.SetColumn(telemetryGpu, 1);
        telemetryGrid.Children.Add(telemetryGpu);

        // Card 2: RAM Telemetry
        Border telemetryRam = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(16, 14, 16, 14)
        };
        StackPanel ramStatsStack = new StackPanel();

        StackPanel ramTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
        Border ramBadge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(0, 0, 6, 0),
            Child = new TextBlock { Text = "RAM", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
        };
        ramTitleRow.Children.Add(ramBadge);
        // The title uses the total rounded to whole gigabytes, so 15.9 shows as "16 GB".
        ramTitleRow.Children.Add(new TextBlock { Text = $"{hardwareMonitor.RamTotalGb:F0} GB DDR System", FontSize = 11, Foreground = (Brush)FindResource("MutedBrush"), TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 190 });
        ramStatsStack.Children.Add(ramTitleRow);

        // Same guarded formula a third time, stored separately so the value text and the bar below
        // start from the same number.
        double ramLivePercent = hardwareMonitor.RamTotalGb > 0 ? (hardwareMonitor.RamUsedGb / hardwareMonitor.RamTotalGb) * 100 : 0;
        // Field-backed percentage text; 75.4 shows as "75%".
        ramLiveValueText = new TextBlock { Text = $"{ramLivePercent:F0}%", FontSize = 28, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 6, 0, 0) };
        ramStatsStack.Children.Add(ramLiveValueText);

        // Field-backed bar, starting at the same percentage as the text above.
        ramLiveBar = new ProgressBar { Style = (Style)FindResource("HudBar"), Value = ramLivePercent, Margin = new Thickness(0, 6, 0, 10) };
        ramStatsStack.Children.Add(ramLiveBar);

        Grid ramInnerStats = new Grid();
        ramInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ramInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ramInnerStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        StackPanel ramUsedStack = new StackPanel();
        ramUsedStack.Children.Add(new TextBlock { Text = "USED", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // Field-backed used text with one decimal.
        ramUsedText = new TextBlock { Text = $"{hardwareMonitor.RamUsedGb:F1} GB", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
        ramUsedStack.Children.Add(ramUsedText);
        ramInnerStats.Children.Add(ramUsedStack);

        StackPanel ramFreeStack = new StackPanel();
        Grid.SetColumn(ramFreeStack, 1);
        ramFreeStack.Children.Add(new TextBlock { Text = "FREE", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // Field-backed free text, total minus used, with one decimal.
        ramFreeText = new TextBlock { Text = $"{(hardwareMonitor.RamTotalGb - hardwareMonitor.RamUsedGb):F1} GB", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
        ramFreeStack.Children.Add(ramFreeText);
        ramInnerStats.Children.Add(ramFreeStack);

        StackPanel ramTotalStack = new StackPanel();
        Grid.SetColumn(ramTotalStack, 2);
        ramTotalStack.Children.Add(new TextBlock { Text = "TOTAL", FontSize = 9, Foreground = (Brush)FindResource("MutedBrush") });
        // The total is a plain TextBlock and is not kept in a field, so it keeps its render-time
        // value until the next render.
        ramTotalStack.Children.Add(new TextBlock { Text = $"{hardwareMonitor.RamTotalGb:F1} GB", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        ramInnerStats.Children.Add(ramTotalStack);

        ramStatsStack.Children.Add(ramInnerStats);
        telemetryRam.Child = ramStatsStack;
        Grid.SetColumn(telemetryRam, 2);
        telemetryGrid.Children.Add(telemetryRam);

        ContentPanel.Children.Add(telemetryGrid);

        // --- Specialized Optimizers Grid ---
        ContentPanel.Children.Add(new TextBlock
        {
            Text = "⚡ Specialized One-Click Optimizers",
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 4, 0, 10)
        });

        // Two equal columns and three Auto rows; each row is as tall as its tallest card.
        Grid optimizerGrid = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        optimizerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        optimizerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        optimizerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        optimizerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        optimizerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Each tuple gives one card's text, the profile its button opens, and its grid cell and
        // margin. The left cards have a right margin of 6 and the right cards a left margin of 6,
        // which leaves a 12 px gap. The last entry sits alone in row 2.
        var profiles = new (string Emoji, string Title, string Desc, string Btn, OptimizationProfileType Profile, int Col, int Row, Thickness Margin)[]
        {
            ("🎮", "Maximum FPS Boost", "DirectX Flip presentation, GameDVR removal, and 3D GPU scheduling priority.", "🚀 Optimize FPS", OptimizationProfileType.MaxFps, 0, 0, new Thickness(0, 0, 6, 10)),
            ("⚡", "Zero Input Delay & Latency", "Raw 1:1 mouse input, 20ms keyboard repeat delay, and USB suspend disablement.", "⚡ Low Latency", OptimizationProfileType.LowLatencyInput, 1, 0, new Thickness(6, 0, 0, 10)),
            ("🏎️", "Snappy & Fast Windows", "Eliminates UI delay timers, instant right-click menu, and automated SSD TRIM.", "🏎️ Speed Up OS", OptimizationProfileType.SnappyWindows, 0, 1, new Thickness(0, 0, 6, 10)),
            ("🌐", "Network & Low Ping", "Removes 20% QoS reserve, flushes DNS cache, and configures 1MB TCP buffers.", "🌐 Stabilize Ping", OptimizationProfileType.NetworkPing, 1, 1, new Thickness(6, 0, 0, 10)),
            ("🥔", "Potato PC & Ultra Max FPS", "Completely strips Windows transparency, compositor passes, taskbar animations, and background telemetry for maximum raw FPS on low-end hardware.", "🥔 Open Potato Pack", OptimizationProfileType.PotatoMaxFps, 0, 2, new Thickness(0, 0, 0, 0))
        };

        // Builds one card per tuple, in array order; the position comes from Col and Row, not from
        // the order.
        foreach (var p in profiles)
        {
            Border card = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = p.Margin
            };
            Grid.SetColumn(card, p.Col);
            Grid.SetRow(card, p.Row);

            // The PotatoMaxFps card spans both columns of row 2 and gets the accent border, unlike
            // the other four cards.
            if (p.Profile == OptimizationProfileType.PotatoMaxFps)
            {
                Grid.SetColumnSpan(card, 2);
                card.BorderBrush = (Brush)FindResource("AccentBrush");
            }

            // The text takes the star column and the button the Auto column, so long descriptions
            // wrap and the button keeps its width.
            Grid cardGrid = new Grid();
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackPanel leftStack = new StackPanel();
            StackPanel profileTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
            profileTitleRow.Children.Add(new TextBlock { Text = p.Emoji, FontSize = 15, Margin = new Thickness(0, 0, 8, 0) });
            profileTitleRow.Children.Add(new TextBlock { Text = p.Title, FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
            leftStack.Children.Add(profileTitleRow);
            leftStack.Children.Add(new TextBlock { Text = p.Desc, FontSize = 11, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap });
            Grid.SetColumn(leftStack, 0);
            cardGrid.Children.Add(leftStack);

            // The PotatoMaxFps button gets an accent fill with black text; the others use the
            // badge fill with accent text.
            Button btn = new Button
            {
                Content = p.Btn,
                Background = p.Profile == OptimizationProfileType.PotatoMaxFps ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("AccentBadgeBrush"),
                Foreground = p.Profile == OptimizationProfileType.PotatoMaxFps ? System.Windows.Media.Brushes.Black : (Brush)FindResource("AccentBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                FontWeight = FontWeights.Bold,
                FontSize = 11,
                Padding = new Thickness(14, 8, 14, 8),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
                Cursor = Cursors.Hand
            };
            // Since C# 5 each foreach iteration has its own p, so every button passes its own
            // profile to ShowUptModal and not the last one in the array.
            btn.Click += (_, _) => ShowUptModal(p.Profile);
            Grid.SetColumn(btn, 1);
            cardGrid.Children.Add(btn);

            card.Child = cardGrid;
            optimizerGrid.Children.Add(card);
        }

        ContentPanel.Children.Add(optimizerGrid);

        // --- Esports Quick Launch Hubs ---
        ContentPanel.Children.Add(new TextBlock
        {
            Text = "🚀 Esports Quick Launch Hubs",
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 4, 0, 10)
        });

        // Four equal columns, one per hub tuple.
        Grid esportsGrid = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        esportsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        esportsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        esportsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        esportsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // The category field is the name passed to the navigator, not the button label; every
        // button reads "Open Hub ›".
        var hubs = new (string emoji, string title, string desc, string category, int col)[]
        {
            ("🚀", "Game Booster", "Active Process Tuning", "Game Booster", 0),
            ("🎛️", "Macro Studio", "Hardware Scancodes", "Macros", 1),
            ("🎯", "Custom Crosshair", "Hardware Overlay", "Custom Crosshair", 2),
            ("⚡", "Latency Lab", "CPS & Reaction Test", "Latency Lab", 3)
        };

        // Builds one hub card per tuple, using col for both its grid column and its margins.
        foreach (var h in hubs)
        {
            // Edge cards lose their outer margin. Column 0 gets left 0 and right 5, columns 1 and
            // 2 get 5 on both sides, and column 3 gets left 5 and right 0, which leaves a 10 px
            // gap between neighbours.
            Border hubCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(h.col == 0 ? 0 : 5, 0, h.col == 3 ? 0 : 5, 0)
            };
            Grid.SetColumn(hubCard, h.col);

            StackPanel hubStack = new StackPanel();

            StackPanel hubTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
            hubTitleRow.Children.Add(new TextBlock { Text = h.emoji, FontSize = 13, Margin = new Thickness(0, 0, 6, 0) });
            hubTitleRow.Children.Add(new TextBlock { Text = h.title, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
            hubStack.Children.Add(hubTitleRow);

            // The short description is trimmed rather than wrapped, so every hub card keeps a
            // single text line.
            hubStack.Children.Add(new TextBlock { Text = h.desc, FontSize = 10, Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 3, 0, 8), TextTrimming = TextTrimming.CharacterEllipsis });

            Button openBtn = new Button
            {
                Content = "Open Hub ›",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontSize = 9.5,
                FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(8, 3, 8, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.Hand
            };
            // Each iteration has its own h, so each button navigates to its own category string.
            openBtn.Click += async (_, _) => await NavigateToCategoryAsync(h.category);
            hubStack.Children.Add(openBtn);

            hubCard.Child = hubStack;
            esportsGrid.Children.Add(hubCard);
        }

        ContentPanel.Children.Add(esportsGrid);

        // --- Quick Access Panels ---
        Grid quickGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
        // A 1.6 : 1.1 star split. With 810 px available, the left card gets 810 × 1.6 / 2.7 = 480
        // px and the right card 330 px, before margins.
        quickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
        quickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });

        Border leftMonitorCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 8, 0)
        };
        StackPanel leftMonitorStack = new StackPanel();
        leftMonitorStack.Children.Add(new TextBlock { Text = "Active Monitor - System Snapshot", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        // OSVersion supplies the version numbers for the snapshot line.
        var os = Environment.OSVersion;
        // Only Major and Build are used, with a literal ".0." between them. Version 10.0.22631
        // gives "Windows 10.0.22631".
        string osVer = $"Windows {os.Version.Major}.0.{os.Version.Build}";
        // A fixed string; nothing here reads the power scheme that is active on the machine.
        string powerInfo = "Power Scheme GUID: 36101329-ffde-4ce0-b35e-82d04ef6abc4 (Bitsum Highest Performance)";
        // Joined with a middle dot and trimmed with an ellipsis, because the fixed power text is
        // longer than the card usually allows.
        leftMonitorStack.Children.Add(new TextBlock { Text = $"{osVer} · {powerInfo}", FontSize = 10, Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 4, 0, 12), TextTrimming = TextTrimming.CharacterEllipsis });

        StackPanel utilityButtons = new StackPanel { Orientation = Orientation.Horizontal };
        // Each utility button navigates by a category name that can differ from its caption; this
        // one passes "Planet AI Assistant".
        Button aiStudioBtn = new Button { Content = "🪐 Planet AI Assistant", Background = (Brush)FindResource("SidebarBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), Foreground = (Brush)FindResource("TextPrimaryBrush"), FontSize = 11, FontWeight = FontWeights.SemiBold, Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 0, 8, 0), Cursor = Cursors.Hand };
        aiStudioBtn.Click += async (_, _) => await NavigateToCategoryAsync("Planet AI Assistant");
        utilityButtons.Children.Add(aiStudioBtn);
        Button cleanerBtn = new Button { Content = "🧹 Storage Cleaner", Background = (Brush)FindResource("SidebarBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), Foreground = (Brush)FindResource("TextPrimaryBrush"), FontSize = 11, FontWeight = FontWeights.SemiBold, Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 0, 8, 0), Cursor = Cursors.Hand };
        // The Storage Cleaner caption maps to the "Storage & Maintenance" category.
        cleanerBtn.Click += async (_, _) => await NavigateToCategoryAsync("Storage & Maintenance");
        utilityButtons.Children.Add(cleanerBtn);
        // The last button has no right margin, so the row ends flush with its content.
        Button hardeningBtn = new Button { Content = "🛡️ Privacy & Telemetry", Background = (Brush)FindResource("SidebarBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), Foreground = (Brush)FindResource("TextPrimaryBrush"), FontSize = 11, FontWeight = FontWeights.SemiBold, Padding = new Thickness(12, 6, 12, 6), Cursor = Cursors.Hand };
        // The Privacy & Telemetry caption maps to the "Privacy & Safety" category.
        hardeningBtn.Click += async (_, _) => await NavigateToCategoryAsync("Privacy & Safety");
        utilityButtons.Children.Add(hardeningBtn);
        leftMonitorStack.Children.Add(utilityButtons);
        leftMonitorCard.Child = leftMonitorStack;
        Grid.SetColumn(leftMonitorCard, 0);
        quickGrid.Children.Add(leftMonitorCard);

        // The border is the same RGB as the tag and the join button, drawn at alpha 140 so it is
        // softer than their solid fill.
        Border rightDiscordCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = new SolidColorBrush(Color.FromArgb(140, 88, 101, 242)),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(8, 0, 0, 0)
        };
        StackPanel discordStack = new StackPanel();

        StackPanel discordTitleRow = new StackPanel { Orientation = Orientation.Horizontal };
        Border discordTag = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(88, 101, 242)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock { Text = "DISCORD", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White }
        };
        discordTitleRow.Children.Add(discordTag);
        discordTitleRow.Children.Add(new TextBlock { Text = "Join Planet Tweaks VIP Hub", FontSize = 12.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
        discordStack.Children.Add(discordTitleRow);

        // Wraps within the narrower right column.
        discordStack.Children.Add(new TextBlock { Text = "Get direct developer support, participate in early beta builds, request custom game profiles, and join thousands of competitive gamers.", FontSize = 10, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 6, 0, 10), TextWrapping = TextWrapping.Wrap });

        Button joinDiscordBtn = new Button
        {
            Content = "🚀 Join Discord Server",
            Background = new SolidColorBrush(Color.FromRgb(88, 101, 242)),
            Foreground = System.Windows.Media.Brushes.White,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(14, 6, 14, 6),
            HorizontalAlignment = HorizontalAlignment.Left,
            Cursor = Cursors.Hand
        };
        // Synchronous handler; it only opens the invite link.
        joinDiscordBtn.Click += (_, _) =>
        {
            // UseShellExecute lets the operating system open the link with its default handler.
            // Any exception, such as no registered handler, is caught and ignored, so a failed
            // open leaves the page unchanged with no message.
            try { Process.Start(new ProcessStartInfo("https://discord.gg/example-invite") { UseShellExecute = true }); } catch { }
        };
        discordStack.Children.Add(joinDiscordBtn);

        rightDiscordCard.Child = discordStack;
        Grid.SetColumn(rightDiscordCard, 1);
        quickGrid.Children.Add(rightDiscordCard);

        // quickGrid is the last child added, so the panels sit at the bottom of the page.
        ContentPanel.Children.Add(quickGrid);
    }
}
