/*
 * Reverts every checked tweak through tweakManager and resets each successful one's toggle and
 * status pill to the stock look. It then re-reads all statuses and reports how many were restored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;
using planet_tweaks.TweakProviders;

namespace planet_tweaks;

public partial class MainWindow
{
    private async void RevertAll_Click(object sender, RoutedEventArgs e)
    {
        applyAllBtn.IsEnabled = false;
        revertAllBtn.IsEnabled = false;
        revertAllBtn.Content = "Restoring...";
        int restored = 0;
        // Reverts are awaited one at a time in allToggles order; an unchecked toggle is skipped.
        foreach (var (tweak, check, statusText, pill, color) in allToggles)
        {
            if (check.IsChecked == true)
            {
                var result = await tweakManager.Revert(tweak);
                // A failed revert leaves its toggle checked and its pill unchanged, and it is not
                // counted.
                if (result.Success)
                {
                    check.IsChecked = false;
                    pill.Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
                    pill.BorderBrush = new SolidColorBrush(Color.FromRgb(40, 40, 48));
                    pill.BorderThickness = new Thickness(1);
                    statusText.Text = "STOCK";
                    statusText.Foreground = new SolidColorBrush(Color.FromRgb(113, 113, 122));
                    restored++;
                }
            }
        }
        // Statuses are re-read only after every revert has finished.
        RefreshAllStatuses();
        revertAllBtn.Content = "↩ Restore All Defaults";
        applyAllBtn.IsEnabled = true;
        revertAllBtn.IsEnabled = true;
        ShowNotification($"↩ Restored {restored} app settings to default.", true);
    }
}
