/*
 * Builds the ghost-app page from a scan. ScanGhostAppsUiAsync asks GhostAppService for results and
 * drops entries in the NotInstalled state. It sets the summary line and the freeze-all button from
 * the remaining counts, then adds one card per remaining app, or a single placeholder card when
 * none remain. The buttons on each card depend on the app's state. Each button handler disables
 * itself, calls ServicePatcherService or GhostAppService, shows a notification and then calls
 * ScanGhostAppsUiAsync again. That call clears and rebuilds every card, whether the action
 * succeeded or threw.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;
using Microsoft.Win32;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds the whole card list on every call, so it is used both for the first scan and as the
    /// refresh step at the end of each button handler below.
    /// </summary>
    private async Task ScanGhostAppsUiAsync()
    {
        // Clearing first removes cards from the previous scan, including any buttons left in their
        // busy state, before the new results arrive.
        ghostCardsStack.Children.Clear();
        ghostStatusSummaryText.Text = "Scanning active services and processes...";
        scanGhostBtn.IsEnabled = false;

        var results = await GhostAppService.ScanGhostAppsAsync();
        // Filtering here means the counts, the summary and the cards below all cover installed
        // apps only.
        var displayedApps = results.Where(s => s.State != GhostAppState.NotInstalled).ToList();
        int activeGhosts = displayedApps.Count(s => s.State == GhostAppState.RunningGhost);
        // optimizedCount is used only in the all-optimized summary message.
        int optimizedCount = displayedApps.Count(s => s.State == GhostAppState.OptimizedDemand);

        // Any running ghost takes priority over optimized apps: with 2 running and 3 optimized,
        // the text reads "Detected 2 Installed Apps" and freeze-all is enabled. With 1 running,
        // the plural "s" is dropped.
        if (activeGhosts > 0)
        {
            ghostStatusSummaryText.Text = $"⚠️ Detected {activeGhosts} Installed App{(activeGhosts > 1 ? "s" : "")} with Active Ghost Watchdogs";
            ghostStatusSummaryText.Foreground = new SolidColorBrush(Color.FromRgb(251, 113, 133));
            freezeAllGhostBtn.IsEnabled = true;
        }
        else if (displayedApps.Count > 0)
        {
            ghostStatusSummaryText.Text = $"✅ All Installed Apps Optimized ({optimizedCount} Frozen to Demand-Only)";
            ghostStatusSummaryText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
            freezeAllGhostBtn.IsEnabled = false;
        }
        else
        {
            ghostStatusSummaryText.Text = "✅ Clean System · No background ghost apps detected on this PC";
            ghostStatusSummaryText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
            freezeAllGhostBtn.IsEnabled = false;
        }

        // The placeholder card is the only content in the list in this case, because the foreach
        // below then has nothing to iterate.
        if (displayedApps.Count == 0)
        {
            var emptyCard = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(20, 20, 26)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 46)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var emptyStack = new StackPanel();
            emptyStack.Children.Add(new TextBlock
            {
                Text = "✓ Zero Ghost Watchdogs Active",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            emptyStack.Children.Add(new TextBlock
            {
                Text = "None of the tracked persistent apps (AnyDesk, TeamViewer, Epic Games, Razer Synapse, Logitech G Hub, Discord, Spotify) have active boot services running on this PC. Only installed apps are displayed.",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 16
            });
            emptyCard.Child = emptyStack;
            ghostCardsStack.Children.Add(emptyCard);
        }

        // One card per displayed app, in the order returned by the scan.
        foreach (var app in displayedApps)
        {
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(20, 20, 26)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 46)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 8)
            };

            // Column 0 uses the default star width and takes the remaining space for the text.
            // Column 1 is sized to its content and holds the action buttons.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var infoStack = new StackPanel();
            var titleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };

            titleRow.Children.Add(new TextBlock
            {
                Text = $"{app.Definition.Icon} {app.Definition.Name}",
                FontSize = 13.5,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            });

            // Category badge. The category is upper-cased with the invariant culture, so the
            // result does not depend on the user's locale.
            titleRow.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(45, 45, 55)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = app.Definition.Category.ToUpperInvariant(),
                    FontSize = 9,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175))
                }
            });

            var tagBorder = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 2, 8, 2),
                VerticalAlignment = VerticalAlignment.Center
            };

            var tagText = new TextBlock
            {
                FontSize = 9.5,
                FontWeight = FontWeights.Bold
            };

            // The state picks the colour and wording of the status tag. The action buttons further
            // down use the same state test.
            switch (app.State)
            {
                case GhostAppState.RunningGhost:
                    tagBorder.Background = new SolidColorBrush(Color.FromArgb(35, 244, 63, 94));
                    tagBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(244, 63, 94));
                    tagBorder.BorderThickness = new Thickness(1);
                    // The wording tells the two running cases apart: with one or more live
                    // processes it reports RAM usage, and with none it reports only the auto-start
                    // service.
                    tagText.Text = app.ActiveProcesses.Count > 0 ? "⚠️ GHOST ACTIVE (Running in RAM)" : "⚠️ AUTO-START SERVICE ACTIVE";
                    tagText.Foreground = new SolidColorBrush(Color.FromRgb(251, 113, 133));
                    break;
                case GhostAppState.OptimizedDemand:
                    tagBorder.Background = new SolidColorBrush(Color.FromArgb(30, 16, 185, 129));
                    tagBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    tagBorder.BorderThickness = new Thickness(1);
                    tagText.Text = "✅ DEMAND-ONLY (Silent / Never Boots in Background)";
                    tagText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    break;
                // Any state other than the two above lands here and gets the grey preview styling.
                case GhostAppState.NotInstalled:
                default:
                    tagBorder.Background = new SolidColorBrush(Color.FromArgb(15, 148, 163, 184));
                    tagBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                    tagBorder.BorderThickness = new Thickness(1);
                    tagText.Text = "👁️ PREVIEW (Not Installed on this PC)";
                    tagText.Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                    break;
            }

            tagBorder.Child = tagText;
            titleRow.Children.Add(tagBorder);
            infoStack.Children.Add(titleRow);

            infoStack.Children.Add(new TextBlock
            {
                Text = app.Definition.Description,
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 16, 2)
            });

            var bottomStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
            bottomStack.Children.Add(new TextBlock
            {
                Text = $"⚡ {app.Definition.ImpactDescription}",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                Margin = new Thickness(0, 0, 12, 0)
            });

            // Only one list is shown: live process names take priority, and detected service names
            // appear only when no process is active. With neither, only the impact line is shown.
            if (app.ActiveProcesses.Count > 0)
            {
                bottomStack.Children.Add(new TextBlock
                {
                    Text = $"Active daemons: {string.Join(", ", app.ActiveProcesses)}",
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.FromRgb(244, 114, 182))
                });
            }
            else if (app.DetectedServices.Count > 0)
            {
                bottomStack.Children.Add(new TextBlock
                {
                    Text = $"Detected services: {string.Join(", ", app.DetectedServices)}",
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128))
                });
            }

            infoStack.Children.Add(bottomStack);

            grid.Children.Add(infoStack);

            var actionPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Only the action panel is given a column; infoStack stays in the default column 0.
            Grid.SetColumn(actionPanel, 1);

            // Running ghosts get two actions: freeze, which changes services and then stops
            // processes, and force close, which only ends processes.
            if (app.State == GhostAppState.RunningGhost)
            {
                var freezeBtn = new Button
                {
                    Content = "❄️ Freeze to Demand-Only",
                    Background = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    FontSize = 11,
                    Padding = new Thickness(12, 6, 12, 6),
                    Margin = new Thickness(0, 0, 6, 0),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // The handler captures this iteration's app, so it acts on the entry the card was
                // built from, not on state re-read at click time. The rescan rebuilds the card, so
                // the disabled button is never re-enabled here.
                freezeBtn.Click += async (s, e) =>
                {
                    // Disabling the button and changing its text stops repeated clicks while the
                    // awaits run.
                    freezeBtn.IsEnabled = false;
                    freezeBtn.Content = "Freezing...";
                    try
                    {
                        // For each service the start type is set to 3 (demand start) before the
                        // service is stopped. If any call throws, the remaining services and the
                        // process step are skipped and the catch block reports the error.
                        foreach (var svc in app.DetectedServices)
                        {
                            await ServicePatcherService.SetServiceStartTypeAsync(svc, 3);
                            await ServicePatcherService.StopServiceAsync(svc);
                        }
                        // Processes are handled only after all service calls have completed
                        // without an exception.
                        await GhostAppService.KillAppProcessesAsync(app.Definition);
                        ShowNotification($"❄️ {app.Definition.Name} background ghost watchdogs frozen successfully.", true);
                        // The rescan replaces this card with one built from the new state. If the
                        // app now scans as OptimizedDemand, it comes back with the restore and
                        // re-freeze buttons.
                        await ScanGhostAppsUiAsync();
                    }
                    catch (Exception ex)
                    {
                        // Failure notices pass false and a six-second TimeSpan. The page is still
                        // rescanned, so services that were changed before the failure are shown in
                        // their new state.
                        ShowNotification($"Freeze failed: {ex.Message}", false, TimeSpan.FromSeconds(6));
                        await ScanGhostAppsUiAsync();
                    }
                };

                var killBtn = new Button
                {
                    Content = "⚡ Force Close",
                    Background = new SolidColorBrush(Color.FromRgb(220, 38, 38)),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    FontSize = 11,
                    Padding = new Thickness(10, 6, 10, 6),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // Force close leaves service start types untouched, so the app can show up as a
                // running ghost again on the next scan if its services still start automatically.
                killBtn.Click += async (s, e) =>
                {
                    killBtn.IsEnabled = false;
                    killBtn.Content = "Closing...";
                    try
                    {
                        await GhostAppService.ForceKillAppAsync(app.Definition);
                        ShowNotification($"⚡ Force-closed all instances & child processes of {app.Definition.Name}.", true);
                        await ScanGhostAppsUiAsync();
                    }
                    catch (Exception ex)
                    {
                        ShowNotification($"Force close failed: {ex.Message}", false, TimeSpan.FromSeconds(6));
                        await ScanGhostAppsUiAsync();
                    }
                };

                actionPanel.Children.Add(freezeBtn);
                actionPanel.Children.Add(killBtn);
            }
            else if (app.State == GhostAppState.OptimizedDemand)
            {
                var restoreBtn = new Button
                {
                    Content = "↩️ Restore to Automatic",
                    Background = new SolidColorBrush(Color.FromRgb(24, 24, 30)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(60, 60, 72)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 10.5,
                    Padding = new Thickness(10, 5, 10, 5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(0, 0, 6, 0)
                };
                // Restore only changes start types and does not start any service, so processes
                // appear again only when the services are next started.
                restoreBtn.Click += async (s, e) =>
                {
                    restoreBtn.IsEnabled = false;
                    restoreBtn.Content = "Restoring...";
                    try
                    {
                        // Each detected service is changed in turn; an exception stops the loop,
                        // and the services after it keep their current start type.
                        foreach (var svc in app.DetectedServices)
                        {
                            // Start type 2 is automatic; "uhssvc" (compared case-insensitively)
                            // gets 4 (disabled) instead.
                            await ServicePatcherService.SetServiceStartTypeAsync(svc, svc.Equals("uhssvc", StringComparison.OrdinalIgnoreCase) ? 4 : 2);
                        }
                        ShowNotification($"🔙 Startup configuration for {app.Definition.Name} restored to automatic.", true);
                        await ScanGhostAppsUiAsync();
                    }
                    catch (Exception ex)
                    {
                        ShowNotification($"Restore failed: {ex.Message}", false, TimeSpan.FromSeconds(6));
                        await ScanGhostAppsUiAsync();
                    }
                };

                var reFreezeBtn = new Button
                {
                    Content = "❄️ Re-Freeze",
                    Background = new SolidColorBrush(Color.FromRgb(24, 24, 30)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 10.5,
                    Padding = new Thickness(10, 5, 10, 5),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // Same service steps as the freeze handler above, but without the process call,
                // since this state has no processes to end.
                reFreezeBtn.Click += async (s, e) =>
                {
                    reFreezeBtn.IsEnabled = false;
                    reFreezeBtn.Content = "Re-Freezing...";
                    try
                    {
                        foreach (var svc in app.DetectedServices)
                        {
                            await ServicePatcherService.SetServiceStartTypeAsync(svc, 3);
                            await ServicePatcherService.StopServiceAsync(svc);
                        }
                        ShowNotification($"❄️ {app.Definition.Name} background ghost watchdogs frozen successfully.", true);
                        await ScanGhostAppsUiAsync();
                    }
                    catch (Exception ex)
                    {
                        ShowNotification($"Freeze failed: {ex.Message}", false, TimeSpan.FromSeconds(6));
                        await ScanGhostAppsUiAsync();
                    }
                };

                actionPanel.Children.Add(restoreBtn);
                actionPanel.Children.Add(reFreezeBtn);
            }
            else
            {
                var previewBtn = new Button
                {
                    Content = "👁️ Preview Only",
                    Background = new SolidColorBrush(Color.FromRgb(18, 18, 22)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(36, 36, 44)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                    FontSize = 10.5,
                    Padding = new Thickness(10, 5, 10, 5),
                    IsEnabled = false,
                    ToolTip = "App not detected on this PC. Preset is armed if installed."
                };
                actionPanel.Children.Add(previewBtn);
            }

            // Added after infoStack, so the button panel sits in column 1 of the grid.
            grid.Children.Add(actionPanel);
            card.Child = grid;
            ghostCardsStack.Children.Add(card);
        }
        // Re-enabled only once every card has been built, so a new scan cannot overlap the
        // rendering loop.
        scanGhostBtn.IsEnabled = true;
    }
}
