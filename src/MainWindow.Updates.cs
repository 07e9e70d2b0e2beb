using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace planet_tweaks;

/// <summary>
/// The update banner over the page, and the background checks started with the window.
/// </summary>
public partial class MainWindow
{
    // Update controls of MainWindow.UpdatesAndPreLaunch.cs (built in code, not in MainWindow.xaml).
    private Button CheckUpdatesBtn = null!;
    private Button ToggleNotesBtn = null!;
    private Button InstallUpdateBtn = null!;
    private Button InstallNovaBtn = null!;
    private Border NotesCard = null!;
    private TextBlock NotesTitleText = null!;
    private TextBlock NotesDateText = null!;
    private TextBlock NotesBody = null!;
    private Border UProgressCard = null!;
    private ProgressBar UProgressBar = null!;
    private TextBlock UProgressPercent = null!;
    private TextBlock UProgressText = null!;
    private TextBlock UProgressSub = null!;

    private DispatcherTimer? healthAlertTimer;

    /// <summary>
    /// Checks the update server once at start; a newer release is kept as pendingUpdate and offered
    /// in the banner. A failed check stays silent.
    /// </summary>
    private async Task CheckForUpdatesOnStartupAsync()
    {
        var result = await autoUpdateService.CheckForUpdatesAsync();
        if (!result.HasUpdate || result.Info == null) return;

        pendingUpdate = result.Info;
        UpdateBannerTitle.Text = $"Planet Tweaks {result.Info.Title} (v{result.Info.Version}) is available!";
        UpdateBannerNotes.Text = string.IsNullOrWhiteSpace(result.Info.ReleaseNotes)
            ? "Click Update Now to download and install automatically in the background."
            : result.Info.ReleaseNotes;
        UpdateBannerDetailsBorder.Visibility = Visibility.Collapsed;
        UpdateDetailsToggleBtn.Content = "▼ View Changelog";
        UpdateBanner.Visibility = Visibility.Visible;
    }

    /// <summary>Repeats the tray health alerts every hour while the app runs.</summary>
    private void StartHourlyHealthAlerts()
    {
        healthAlertTimer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        healthAlertTimer.Tick += (_, _) => _ = notificationService.CheckSystemHealthAlertsAsync();
        healthAlertTimer.Start();
    }

    private void UpdateDismissBtn_Click(object sender, RoutedEventArgs e) => UpdateBanner.Visibility = Visibility.Collapsed;

    private void UpdateDetailsToggleBtn_Click(object sender, RoutedEventArgs e)
    {
        bool open = UpdateBannerDetailsBorder.Visibility == Visibility.Visible;
        UpdateBannerDetailsBorder.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
        UpdateDetailsToggleBtn.Content = open ? "▼ View Changelog" : "▲ Hide Changelog";
    }
}
