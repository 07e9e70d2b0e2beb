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
        /// Scans first and returns early with a neutral notice when nothing is applied, so the
        /// button is never disabled for no work.
        /// </summary>
        private async void RollbackAllBtn_Click(object sender, RoutedEventArgs e)
        {
            var report = await TweakInspectorService.Instance.ScanAppliedTweaksAsync(tweakManager);
            if (report.DetectedTweaks.Count == 0)
            {
                ShowNotification("No applied tweaks to revert.", true);
                return;
            }

            rollbackAllBtn.IsEnabled = false;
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
