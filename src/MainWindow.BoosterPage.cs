/*
 * Event handlers for the booster and tweaks pages of the main window, kept in small scope classes
 * that hold the controls and references each handler needs. The boost handler splits the process
 * rows into a kill list and a keep list and passes both to the booster service. It then locks the
 * timer resolution, optionally purges RAM and re-renders the page. Per-row scopes chain back to
 * the booster scope and from there to the owning window, so exclusion toggles and end-task buttons
 * reach the shared settings and services through that chain. The tweaks handlers apply or revert
 * every toggle in turn, restyle each row that succeeds and refresh a shared active-count label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    private sealed partial class BoosterPageScope
    {
        /// <summary>
        /// Terminates checked background tasks, locks the global Windows Timer Resolution at 0.500ms,
        /// optionally purges memory, and reloads the page.
        /// </summary>
        internal async void BoostBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disabling first stops a second click from starting another boost while the awaits
            // below are still pending.
            boostBtn.IsEnabled = false;
            boostBtn.Content = "⏳ Terminating background tasks...";

            // A row is killed only when it is checked and not protected, so a protected process
            // survives even if its box is ticked.
            var tasksToKill = checkItems
                .Where(x => x.Item1.IsChecked == true && !x.Item2.IsProtected)
                .Select(x => x.Item2.ProcessName)
                .ToList();
            // Takes every row that is unchecked or protected; a row whose IsChecked is null fits
            // neither condition and so lands in neither list.
            var excludedList = checkItems
                .Where(x => x.Item1.IsChecked == false || x.Item2.IsProtected)
                .Select(x => x.Item2.ProcessName)
                .ToList();

            // The result supplies the terminated count and the memory figure that the summary
            // notification reports.
            var result = await owner.gameBoosterService.BoostAsync(tasksToKill, excludedList);

            // Lock global Windows System Timer Resolution to 0.5ms
            TimerResolutionService.Instance.Lock05ms();

            // Purge memory if enabled
            long ramFreedMb = 0;
            if (owner.appSettings.AutoPurgeRamOnGameLaunch)
            {
                var ramResult = await MemoryOptimizerService.PurgeMemoryAsync();
                // Dividing by 1048576 (2^20) converts bytes to megabytes, and the cast truncates,
                // e.g. 1,572,864 bytes gives 1.5 and then 1 MB.
                ramFreedMb = (long)(ramResult.BytesFreed / 1048576.0);
            }

            // The reported total adds the booster's own freed figure to the purge figure, which
            // stays 0 when auto-purge is off.
            owner.ShowNotification($"✓ Game Booster Applied! Terminated {result.TerminatedCount} processes · Freed {result.MemoryFreedMb + ramFreedMb} MB RAM · Timer locked to 0.500ms.", true);
            await owner.RenderGameBoosterAsync();
        }
    }

    /// <summary>
    /// Per-row state that pairs one listed process with the booster scope it was rendered from.
    /// </summary>
    private sealed class TaskRowScope
    {
        public TaskProcessInfo process;
        public BoosterPageScope booster;

        /// <summary>
        /// Used as the RemoveAll predicate, so entries that differ from the process name only in
        /// letter case still match.
        /// </summary>
        internal bool IsSameProcess(string processName)
        {
            return processName.Equals(process.ProcessName, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class TaskRowCheckScope
    {
        public CheckBox checkBox;
        public TaskRowScope row;

        /// <summary>
        /// Unchecking a row adds its process to the user exclusion list, and checking it again
        /// removes it; settings are saved only when the list actually changed.
        /// </summary>
        internal async void ExcludeTask_Chk_Handler(object sender, RoutedEventArgs e)
        {
            if (checkBox.IsChecked == false)
            {
                // The case-insensitive Contains check keeps the same name from being stored twice
                // in different casing.
                if (!row.booster.owner.appSettings.UserExcludedProcesses.Contains(row.process.ProcessName,
                        StringComparer.OrdinalIgnoreCase))
                {
                    row.booster.owner.appSettings.UserExcludedProcesses.Add(row.process.ProcessName);
                    await row.booster.owner.appSettings.SaveAsync();
                    row.booster.owner.ShowNotification(
                        $"🛡️ '{row.process.DisplayName}' will always be kept open and never auto-selected.", true);
                }
            }
            else
            {
                // Removes every case variant of the name at once; the save runs only if at least
                // one entry was removed.
                if (row.booster.owner.appSettings.UserExcludedProcesses.RemoveAll(row.IsSameProcess) > 0)
                    await row.booster.owner.appSettings.SaveAsync();
            }
        }
    }

    private sealed class EndTaskScope
    {
        public string targetProcName;
        public TaskRowCheckScope check;

        /// <summary>
        /// Ends all instances with the target name; if this fails, nothing is shown and the page is
        /// not re-rendered.
        /// </summary>
        internal async void EndTaskbtn_Click(object sender, RoutedEventArgs e)
        {
            var window = check.row.booster.owner;
            var (success, count, bytesFreed) = window.gameBoosterService.EndTaskByName(targetProcName);
            if (success)
            {
                // Dividing twice by 1024 turns bytes into megabytes, e.g. 5,242,880 bytes is shown
                // as 5 MB.
                window.ShowNotification($"Terminated {targetProcName}.exe ({count} instances · freed {bytesFreed / 1024 / 1024} MB).", true);
                await window.RenderGameBoosterAsync();
            }
        }
    }

    private sealed partial class TweaksPageScope
    {
        public StackPanel ghostCardsStack;
        public TextBlock ghostStatusSummaryText;
        public Button scanGhostBtn;
        public Button freezeAllGhostBtn;
        public MainWindow owner;
        /// <summary>
        /// Each entry holds a tweak, its checkbox, its status badge, its row border and the accent
        /// colour used while it is active.
        /// </summary>
        public List<(Tweak, CheckBox, TextBlock, Border, Color)> allToggles;
        public TextBlock activeStatsText;
        public Button applyAllBtn;
        public Button revertAllBtn;

        internal async void ScanGhostBtn_Click(object sender, RoutedEventArgs e)
        {
            await RenderGhostHunterAsync();
        }

        internal async void FreezeAllGhostBtn_Click(object sender, RoutedEventArgs e)
        {
            freezeAllGhostBtn.IsEnabled = false;
            freezeAllGhostBtn.Content = "Freezing All...";
            // The returned count also picks singular or plural wording in the message.
            int count = await GhostAppService.FreezeAllDetectedAsync();
            owner.ShowNotification($"❄️ Successfully froze {count} ghost app{(count == 1 ? "" : "s")} to Demand-Only.", true);
            await RenderGhostHunterAsync();
        }

        internal void UpdateActiveStatsText()
        {
            // Only IsChecked == true counts as active, so a null state counts as inactive.
            int activeCount = allToggles.Count(t => t.Item2.IsChecked == true);
            int totalCount = allToggles.Count;
            activeStatsText.Text = $"⚡ {activeCount} of {totalCount} Optimizations Active";
        }

        internal async void ApplyAll_Click(object s, RoutedEventArgs a)
        {
            applyAllBtn.IsEnabled = false;
            revertAllBtn.IsEnabled = false;
            applyAllBtn.Content = "Optimizing...";
            var restart = false;
            int appliedCount = 0;
            // Tweaks are applied one at a time, each awaited before the next, and only unchecked
            // ones are tried; a failed tweak leaves its row unchanged and is not counted.
            foreach (var (tweak, cb, badge, border, accentColor) in allToggles)
                if (cb.IsChecked != true)
                {
                    var result = await owner.tweakManager.Apply(tweak);
                    if (result.Success)
                    {
                        if (tweak.RequiresRestart) restart = true;
                        cb.IsChecked = true;
                        // Alpha 35 for the background and 120 for the border give a faint tint and
                        // a stronger outline in the tweak's accent colour.
                        border.Background = new SolidColorBrush(Color.FromArgb(35, accentColor.R, accentColor.G, accentColor.B));
                        border.BorderBrush = new SolidColorBrush(Color.FromArgb(120, accentColor.R, accentColor.G, accentColor.B));
                        border.BorderThickness = new Thickness(1);
                        badge.Text = "ACTIVE";
                        badge.Foreground = new SolidColorBrush(accentColor);
                        appliedCount++;
                    }
                }

            UpdateActiveStatsText();
            applyAllBtn.Content = "⚡ Apply All App Tweaks";
            applyAllBtn.IsEnabled = true;
            revertAllBtn.IsEnabled = true;

            owner.ShowNotification($"⚡ Successfully applied {appliedCount} app optimizations.", true);
            // The restart prompt appears only if at least one tweak that succeeded requires a
            // restart.
            if (restart) owner.ShowRestartPrompt("Applied App Optimizations");
        }

        internal async void RevertAll_Click(object s, RoutedEventArgs a)
        {
            applyAllBtn.IsEnabled = false;
            revertAllBtn.IsEnabled = false;
            revertAllBtn.Content = "Reverting...";
            int revertedCount = 0;
            foreach (var (tweak, cb, badge, border, _) in allToggles)
                if (cb.IsChecked == true)
                {
                    var result = await owner.tweakManager.Revert(tweak);
                    if (result.Success)
                    {
                        cb.IsChecked = false;
                        border.Background = new SolidColorBrush(Color.FromArgb(10, 255, 255, 255));
                        border.BorderBrush = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255));
                        border.BorderThickness = new Thickness(1);
                        // Restores the badge label that matches the tweak's category; any category
                        // not listed falls back to "STANDARD".
                        badge.Text = tweak.Category switch
                        {
                            "Network" => "SAFE",
                            "Timer" => "PRO MODE",
                            "Special" => "REPAIR",
                            "Startup" => "AVOID",
                            "Process" => "OPTIONAL",
                            "Windows" => "BACKUP",
                            "Registry" => "ADVANCED",
                            "GPU" => "ADVANCED",
                            "Ultimate 1% Low Suite" => "ULTIMATE",
                            _ => "STANDARD"
                        };

                        // Network, Process, Windows, Registry and any unlisted category all fall
                        // back to the green (16, 185, 129) default.
                        var origColor = tweak.Category switch
                        {
                            "Timer" => Color.FromRgb(168, 85, 247),
                            "Special" => Color.FromRgb(14, 165, 233),
                            "Startup" => Color.FromRgb(244, 63, 94),
                            "GPU" => Color.FromRgb(249, 115, 22),
                            "Ultimate 1% Low Suite" => Color.FromRgb(6, 182, 212),
                            _ => Color.FromRgb(16, 185, 129)
                        };
                        badge.Foreground = new SolidColorBrush(origColor);
                        revertedCount++;
                    }
                }

            UpdateActiveStatsText();
            revertAllBtn.Content = "↩️ Revert All";
            applyAllBtn.IsEnabled = true;
            revertAllBtn.IsEnabled = true;

            // This message is shown even when nothing was reverted, and reverting never raises a
            // restart prompt.
            owner.ShowNotification($"↩️ Successfully reverted {revertedCount} app optimizations.", true);
        }
    }
}
