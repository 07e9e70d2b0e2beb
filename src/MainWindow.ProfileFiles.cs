/*
 * Lets the user pick a .planetprofile file, load it through the profile manager service and apply
 * it after a confirmation dialog; it also exports a profile shown on a card to a file or deletes
 * it from local storage. Applying runs its steps in a fixed order: speed plan, browser buffer, SSD
 * settings, restart settings, then Wi-Fi, and only a run that gets past the Wi-Fi step reaches the
 * success notification. The export and delete handlers read the profile from the clicked button's
 * Tag, so the code that creates those buttons must set it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;
namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        private async void btnRunProfileFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Planet Profile (*.planetprofile)|*.planetprofile|All Files (*.*)|*.*";
            dialog.Title = "Select a .planetprofile to Run";

            if (dialog.ShowDialog() == true)
            {
                // A null result is the only sign of an unreadable file here; nothing is applied
                // and the user gets an error notification instead.
                var profile = await ProfileManagerService.Instance.LoadProfileFromFileAsync(dialog.FileName);
                if (profile != null)
                {
                    await ExecuteProfileApplication(profile);
                }
                else
                {
                    ShowNotification("Invalid or corrupted .planetprofile file.", false);
                }
            }
        }

        private async Task ExecuteProfileApplication(PlanetProfile profile)
        {
            // Each label becomes "Not Changed" when the mode is null, empty or "none", and the
            // dialog lists only the settings whose label differs, so a profile with every mode at
            // "none" shows a message with no bullet lines.
            string speedModeLabel = (profile.SpeedMode == "none" || string.IsNullOrEmpty(profile.SpeedMode) ? "Not Changed" : profile.SpeedMode);
            string bufferLabel = (profile.BufferMode == "none" || string.IsNullOrEmpty(profile.BufferMode) ? "Not Changed" : profile.BufferMode);
            string ssdLabel = (profile.SsdMode == "none" || string.IsNullOrEmpty(profile.SsdMode) ? "Not Changed" : profile.SsdMode);
            string restartLabel = (profile.RestartMode == "none" || string.IsNullOrEmpty(profile.RestartMode) ? "Not Changed" : profile.RestartMode);
            // The Wi-Fi line is listed whenever an SSID is set, while the connection step further
            // down also needs a non-blank key.
            string wifiLabel = (string.IsNullOrEmpty(profile.WiFiSsid) ? "Not Changed" : profile.WiFiSsid);

            string diagMessage = $"Starting to apply settings from .planetprofile file:\n\n{profile.Name}\n\nDescription:\n{profile.Description}\n\nYour current settings will change:";

            if (speedModeLabel != "Not Changed")
                diagMessage += $"\n• Acceleration Plan: {speedModeLabel}";
            if (bufferLabel != "Not Changed")
                diagMessage += $"\n• Browser Buffer: {bufferLabel}";
            if (ssdLabel != "Not Changed")
                diagMessage += $"\n• SSD Cleanup: {ssdLabel}";
            if (restartLabel != "Not Changed")
                diagMessage += $"\n• Background Restarts: {restartLabel}";
            if (wifiLabel != "Not Changed")
                diagMessage += $"\n• Target Wi-Fi Network: {wifiLabel}";

            diagMessage += "\n\nDo you want to continue?";

            var result = MessageBox.Show(
                diagMessage,
                "Planet Tweaks - Confirm Import",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Closing the dialog or answering No leaves every setting untouched, since all changes
            // happen after this check.
            if (result != MessageBoxResult.Yes)
                return;

            // "ultra-sensitive" has no mode of its own and applies the "daily" optimization; any
            // other value, including "none", skips this step. The service calls go through
            // Task.Run to keep the window responsive.
            if (profile.SpeedMode == "daily" || profile.SpeedMode == "ultra-sensitive")
            {
                await Task.Run(() => SystemOptimizerService.Instance.ApplyOptimization("daily"));
            }
            else if (profile.SpeedMode == "gaming")
            {
                await Task.Run(() => SystemOptimizerService.Instance.ApplyOptimization("gaming"));
            }

            // Only "max" reaches the browser buffer service; any other value leaves it alone.
            if (profile.BufferMode == "max")
            {
                await PerformanceTurboService.Instance.ApplyBrowserTurboAsync("max");
            }

            // The SSD mode string is passed through unchanged, but only for "balanced" and
            // "extreme".
            if (profile.SsdMode == "balanced" || profile.SsdMode == "extreme")
            {
                await Task.Run(() => SsdTrimService.Instance.ApplySettings(profile.SsdMode));
            }

            if (profile.RestartMode == "auto")
            {
                await Task.Run(() => StartupService.Instance.ApplySettings("auto"));
            }

            // A whitespace-only SSID or key skips the Wi-Fi step, and the run still ends with the
            // success notification.
            if (!string.IsNullOrWhiteSpace(profile.WiFiSsid) && !string.IsNullOrWhiteSpace(profile.WiFiKey))
            {
                // Runs on the UI thread; a failed connection is reported and ends the apply
                // without the success notification.
                try 
                {
                    if (!Application.Current.Dispatcher.Invoke(() => WiFiService.Instance.ConnectAndSaveProfile(profile.WiFiSsid, profile.WiFiKey)))
                    {
                        ShowNotification($"Wi-Fi settings were not applied: could not connect to {profile.WiFiSsid}.", false);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ShowNotification($"Wi-Fi settings were not applied: {ex.Message}", false);
                    return;
                }
            }

            ShowNotification("🎉 Profile file applied successfully!", true);
        }

        private async void btnExportProfile_Click(object sender, RoutedEventArgs e)
        {
            PlanetProfile profile;
            // Export needs the clicked Button to carry its PlanetProfile in Tag; any other sender
            // ends the handler without a message.
            if (sender is Button btn && btn.Tag is PlanetProfile p)
            {
                profile = p;
            }
            else
            {
                return; 
            }

            var saveDialog = new SaveFileDialog();
            // Spaces become underscores in the suggested name, e.g. "Night Mode" gives
            // "Night_Mode.planetprofile".
            saveDialog.FileName = $"{profile.Name.Replace(" ", "_")}.planetprofile";
            saveDialog.Filter = "Planet Profile (*.planetprofile)|*.planetprofile|All Files (*.*)|*.*";
            saveDialog.Title = "Export Planet Profile";

            if (saveDialog.ShowDialog() == true)
            {
                await ProfileManagerService.Instance.SaveProfileToFileAsync(profile, saveDialog.FileName);
                ShowNotification($"Exported '{profile.Name}' to {Path.GetFileName(saveDialog.FileName)}!", true);
            }
        }

        private async void btnDeletePlanet_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is PlanetProfile p)
            {
                // The profile is deleted by name and the list is re-rendered afterwards so its
                // card disappears; the notification shows before that refresh.
                await ProfileManagerService.Instance.DeleteLocalProfileAsync(p.Name);
                ShowNotification($"Preset '{p.Name}' deleted.", true);
                await RenderPlanetProfilesAsync();
            }
        }
    }
}
