using System;
using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Models;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The button is disabled from the scan on, so a second click cannot start another
        /// rollback; with nothing applied it comes back at once with a neutral notice.
        /// </summary>
        private async void RollbackAllBtn_Click(object sender, RoutedEventArgs e)
        {
            rollbackAllBtn.IsEnabled = false;
            var report = await TweakInspectorService.Instance.ScanAppliedTweaksAsync(tweakManager);
            if (report.DetectedTweaks.Count == 0)
            {
                rollbackAllBtn.IsEnabled = true;
                ShowNotification("No applied tweaks to revert.", true);
                return;
            }

            rollbackAllBtn.Content = "⏳ Reverting All...";

            // Count is the value returned by the rollback. It is shown as reverted without being
            // checked against the detected total.
            int count = await TweakInspectorService.RollbackAllAppliedTweaksAsync(report.DetectedTweaks);
            ShowNotification($"✓ Successfully reverted {count} applied tweak(s) to stock Windows defaults!", true);

            // Rescans after rolling back so the health report shows the state after the revert.
            await RenderTweakInspectorViewAsync();

            rollbackAllBtn.IsEnabled = true;
            rollbackAllBtn.Content = "↩\uFE0F Rollback All to Windows Stock";
        }
    }
}
