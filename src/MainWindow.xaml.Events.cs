/*
 * Event helpers for the main window. The ghost-app actions disable the clicked button and await
 * GhostAppService. They then notify the user and await the caller's refresh callback, so the list
 * is rebuilt after the change. The GamerTag helpers tint the input border on focus. Saving trims
 * the text, stores it in appSettings, updates the auth profile and sidebar, and starts a cloud
 * sync without waiting for it. The cloud-sync button picks a tag, awaits the sync and reports the
 * outcome. The rest toggle patch notes, show update progress and send both install buttons to
 * PerformInPlaceUpdateAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Services;
using planet_tweaks.Domain;

namespace planet_tweaks
{
    public partial class MainWindow
    {
        /// <summary>
        /// The button is disabled before the await, so further clicks do nothing while the freeze
        /// runs. refreshAsync comes from the caller and runs last, so the redrawn view shows the
        /// new state.
        /// </summary>
        private async void FreezeGhostApp(System.Windows.Controls.Button freezeBtn, GhostAppDefinition definition, Func<Task> refreshAsync)
        {
            freezeBtn.IsEnabled = false;
            freezeBtn.Content = "Freezing...";
            await GhostAppService.FreezeAppAsync(definition);
            ShowNotification("❄\uFE0F " + definition.Name + " background watchdog stopped & set to Demand-Only.", true);
            await refreshAsync();
        }

        private async void RestoreGhostApp(System.Windows.Controls.Button restoreBtn, GhostAppDefinition definition, Func<Task> refreshAsync)
        {
            restoreBtn.IsEnabled = false;
            restoreBtn.Content = "Restoring...";
            await GhostAppService.RestoreAppAsync(definition);
            ShowNotification("↩\uFE0F " + definition.Name + " restored to Automatic background boot.", true);
            await refreshAsync();
        }

        /// <summary>
        /// Differs from FreezeGhostApp only in keeping the button text and in its message.
        /// </summary>
        private async void ReFreezeGhostApp(System.Windows.Controls.Button reFreezeBtn, GhostAppDefinition definition, Func<Task> refreshAsync)
        {
            reFreezeBtn.IsEnabled = false;
            await GhostAppService.FreezeAppAsync(definition);
            ShowNotification("❄\uFE0F " + definition.Name + " re-frozen to Demand-Only.", true);
            await refreshAsync();
        }

        private void GamerTagBox_GotFocus(Border gamerTagContainer)
        {
            gamerTagContainer.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush");
        }

        private void GamerTagBox_LostFocus(Border gamerTagContainer)
        {
            // Fixed RGB(30, 41, 59) rather than a resource lookup, unlike the focus colour.
            gamerTagContainer.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 41, 59));
        }

        private async void SaveGamerTag(System.Windows.Controls.TextBox tagBox, UserSession currentSession)
        {
            // Trimming comes first, so input of only spaces returns before anything is saved. For
            // example, "  Nova " is stored as "Nova".
            string tag = tagBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(tag)) return;

            appSettings.CustomGamerTag = tag;
            await appSettings.SaveAsync();
            // A null AvatarId falls back to "planet", the same default passed to the cloud sync
            // below.
            FirebaseAuthService.Instance.UpdateProfile(tag, currentSession.AvatarId ?? "planet", currentSession.CustomAvatarPath);
            UpdateAccountSidebarUI();
            // The task is discarded, so the success notice below appears whatever the sync
            // returns.
            _ = SupabaseCloudService.Instance.SyncGamerProfileAsync(tag, currentSession.Email ?? string.Empty, currentSession.AvatarId ?? "planet");
            ShowNotification("✓ GamerTag saved permanently: " + tag, true);
        }

        private void GamerTagBox_KeyDown(System.Windows.Input.KeyEventArgs e, System.Windows.Controls.TextBox tagBox, UserSession currentSession)
        {
            if (e.Key == Key.Enter)
            {
                // SaveGamerTag is async void, so this handler returns at once while the save
                // continues.
                SaveGamerTag(tagBox, currentSession);
            }
        }

        private async void SyncCloudProfile(System.Windows.Controls.Button syncSupabaseBtn, UserSession currentSession)
        {
            syncSupabaseBtn.IsEnabled = false;
            try
            {
                // Precedence is the saved custom tag, then the session GamerTag, then
                // "PlanetGamer". For example, an empty custom tag and a null session tag give
                // "PlanetGamer".
                string tag = string.IsNullOrWhiteSpace(appSettings.CustomGamerTag)
                    ? (currentSession.GamerTag ?? "PlanetGamer")
                    : appSettings.CustomGamerTag;
                bool synced = await SupabaseCloudService.Instance.SyncGamerProfileAsync(tag, currentSession.Email ?? string.Empty, currentSession.AvatarId ?? "planet");
                // A false result is still shown with the second argument true, like success; only
                // the text differs.
                ShowNotification(synced ? "✓ Supabase Cloud Profile synchronized!" : "Supabase Cloud online (local fallback active).", true);
            }
            catch (Exception ex)
            {
                ShowNotification("Cloud sync notice: " + ex.Message, false);
            }
            finally
            {
                // Runs on success and on exception, so the button always comes back with its fixed
                // label.
                syncSupabaseBtn.IsEnabled = true;
                syncSupabaseBtn.Content = "☁\uFE0F Sync Cloud";
            }
        }

        private void TogglePatchNotes(Border notesCard, System.Windows.Controls.Button toggleNotesBtn)
        {
            if (notesCard.Visibility == Visibility.Visible)
            {
                // Collapsed rather than Hidden, so the card gives up its layout space.
                notesCard.Visibility = Visibility.Collapsed;
                toggleNotesBtn.Content = "▼ View Version Patch Notes";
                return;
            }
            notesCard.Visibility = Visibility.Visible;
            toggleNotesBtn.Content = "▲ Hide Patch Notes";
        }

        private void ReportUpdateProgress(System.Windows.Controls.ProgressBar uProgressBar, TextBlock uProgressPercent, TextBlock uProgressSub, int percent)
        {
            // The bar and both labels show the same integer from one call.
            uProgressBar.Value = percent;
            uProgressPercent.Text = $"{percent}%";
            uProgressSub.Text = $"Streaming secure package ({percent}% complete)... Silent installer will launch automatically.";
        }

        private async void InstallUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The two install handlers differ only in this boolean argument.
            await PerformInPlaceUpdateAsync(false);
        }

        private async void InstallNova_Click(object sender, RoutedEventArgs e)
        {
            await PerformInPlaceUpdateAsync(true);
        }
    }
}
