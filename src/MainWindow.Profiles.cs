using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// The Planet Profiles page: capture the current setup, run a profile on this PC, export,
/// import and delete .planetprofile files.
/// </summary>
public partial class MainWindow
{
    private bool _isLoggedIn;

    /// <summary>
    /// LoadProfilesScreenAsync clears ContentPanel itself, which the dispatcher relies on.
    /// </summary>
    private Task RenderPlanetProfilesAsync() => LoadProfilesScreenAsync();

    /// <summary>
    /// Captures the live tweaks, FilterKeys, timer lock, theme and macros into a new local profile.
    /// </summary>
    private async Task SaveCurrentSetupAsProfileAsync()
    {
        try
        {
            var tag = FirebaseAuthService.Instance.CurrentSession.GamerTag;
            // The service keeps one file per name, so the minute stamp keeps saves apart.
            var name = $"{(string.IsNullOrWhiteSpace(tag) ? "PlanetGamer" : tag)} Setup {DateTime.Now.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture)}";
            var profile = ProfileManagerService.Instance.CreateProfileFromCurrentSystem(name, "", tweakManager, macroManager, themeManager, appSettings);
            await ProfileManagerService.Instance.SaveToLocalProfilesAsync(profile);
            ShowNotification($"💾 Saved '{profile.Name}' ({profile.AppliedTweakTitles.Count} tweaks, {profile.Macros.Count} macros)", true);
            await RenderPlanetProfilesAsync();
        }
        catch (Exception ex)
        {
            ShowNotification($"Could not save the profile: {ex.Message}", false);
        }
    }

    /// <summary>
    /// Runs a profile on this PC behind ProfileApplyingOverlay: restore point, hardware filter,
    /// tweaks, FilterKeys and timer lock, then the file-level settings the profile carries.
    /// </summary>
    private async Task RunProfilePipelineAsync(PlanetProfile p)
    {
        ProfileOverlayTitle.Text = $"Running '{p.Name}'";
        ProfileOverlayProgressBar.Value = 0;
        ProfileOverlayPercent.Text = "0%";
        ProfileOverlayStatus.Text = string.Empty;
        ProfileOverlayCrashGuardCard.Visibility = Visibility.Collapsed;
        ProfileOverlayDoneBtn.IsEnabled = false;
        // The window markup starts the button collapsed; it stays shown, disabled until the run ends.
        ProfileOverlayDoneBtn.Visibility = Visibility.Visible;
        ProfileApplyingOverlay.Visibility = Visibility.Visible;

        var result = await ProfileManagerService.Instance.ApplyProfileAsync(p, tweakManager, systemRestore, progress =>
            Dispatcher.Invoke(() =>
            {
                ProfileOverlayProgressBar.Value = progress.Percentage;
                ProfileOverlayPercent.Text = $"{progress.Percentage:0}%";
                ProfileOverlayStatus.Text = progress.StatusMessage;
            }));

        ProfileOverlayTitle.Text = result.Success ? "✨ Profile applied" : "Profile run stopped";
        ProfileOverlayStatus.Text = result.Success
            ? $"{result.AppliedCount} applied · {result.SkippedCount} skipped · restore point {(result.RestorePointCreated ? "created" : "not created")}"
            : result.Error ?? string.Empty;
        if (result.SkippedCount > 0)
        {
            ProfileOverlayCrashGuardText.Text = string.Join("\n", result.SkippedReasons);
            ProfileOverlayCrashGuardCard.Visibility = Visibility.Visible;
        }
        ProfileOverlayDoneBtn.IsEnabled = true;
        ShowNotification(result.Success ? $"✨ '{result.ProfileName}' applied ({result.AppliedCount} optimizations)" : $"'{result.ProfileName}' stopped: {result.Error}", result.Success);

        if (HasFileLevelSettings(p))
            await ExecuteProfileApplication(p);

        // Redrawn so the snapshot line shows the new live count.
        await RenderPlanetProfilesAsync();
    }

    /// <summary>
    /// The same test ExecuteProfileApplication makes for each of its lines.
    /// </summary>
    private static bool HasFileLevelSettings(PlanetProfile p)
    {
        static bool Set(string mode) => !string.IsNullOrEmpty(mode) && mode != "none";
        return Set(p.SpeedMode) || Set(p.BufferMode) || Set(p.SsdMode) || Set(p.RestartMode) || !string.IsNullOrEmpty(p.WiFiSsid);
    }

    private void ProfileOverlayDone_Click(object sender, RoutedEventArgs e)
    {
        ProfileApplyingOverlay.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Picks a .planetprofile, keeps it in the local list and runs it.
    /// </summary>
    private async Task ImportProfileFromFileAsync()
    {
        var dialog = new OpenFileDialog();
        dialog.Filter = "Planet Profile (*.planetprofile)|*.planetprofile|All Files (*.*)|*.*";
        dialog.Title = "Select a .planetprofile to Run";
        if (dialog.ShowDialog() != true) return;

        PlanetProfile? profile;
        try
        {
            profile = await ProfileManagerService.Instance.LoadProfileFromFileAsync(dialog.FileName);
        }
        catch (JsonException)
        {
            // The loader throws on malformed JSON; that is the same unreadable file as a null.
            profile = null;
        }
        if (profile == null)
        {
            ShowNotification("Invalid or corrupted .planetprofile file.", false);
            return;
        }

        // The picked file still runs when it cannot be kept in the local list.
        try
        {
            await ProfileManagerService.Instance.SaveToLocalProfilesAsync(profile);
        }
        catch (Exception ex)
        {
            ShowNotification($"Could not keep the profile in the local list: {ex.Message}", false);
        }
        await RunProfilePipelineAsync(profile);
    }

    private async Task ExportProfileToFileAsync(PlanetProfile p)
    {
        var saveDialog = new SaveFileDialog();
        // Spaces become underscores in the suggested name.
        saveDialog.FileName = $"{p.Name.Replace(" ", "_")}.planetprofile";
        saveDialog.Filter = "Planet Profile (*.planetprofile)|*.planetprofile|All Files (*.*)|*.*";
        saveDialog.Title = "Export Planet Profile";

        if (saveDialog.ShowDialog() == true)
        {
            await ProfileManagerService.Instance.SaveProfileToFileAsync(p, saveDialog.FileName);
            ShowNotification($"Exported '{p.Name}' to {Path.GetFileName(saveDialog.FileName)}!", true);
        }
    }

    /// <summary>
    /// The service matches the value against both the Name and the Id of each local profile.
    /// </summary>
    private async Task DeleteLocalProfileAsync(string idOrName)
    {
        await ProfileManagerService.Instance.DeleteLocalProfileAsync(idOrName);
        ShowNotification("Preset deleted.", true);
        await RenderPlanetProfilesAsync();
    }

    private Border CreateMetaTag(string text)
    {
        return new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(0, 0, 6, 4),
            Child = new TextBlock
            {
                Text = text,
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextSecondaryBrush")
            }
        };
    }

    private void RunLoginFlow()
    {
        OpenAccountModal(false);
    }
}
