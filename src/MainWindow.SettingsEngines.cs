using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace planet_tweaks;

/// <summary>
/// What the Settings page's engine cards, layout buttons and icon buttons call.
/// </summary>
public partial class MainWindow
{
    /// <summary>The Settings sub-tab RenderSettings draws: identity, engines, themes, system or updates.</summary>
    private string _settingsActiveSubTab = "identity";

    /// <summary>
    /// One engine card: icon, title, status badge and description, with the switch (and any extra
    /// control beside it) on the right. The switch is disabled while onToggle runs, so a second
    /// click cannot start another toggle. col 0 or 1 gives the card the gutter of its grid column.
    /// </summary>
    private Border CreateFeatureCard(string icon, string title, string desc, string status, bool isOn, Func<Task> onToggle, int col, UIElement? extra)
    {
        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = isOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(16, 14, 16, 14),
            // The same 12 px gutter as the two-column tweak grids.
            Margin = col == 0 ? new Thickness(0, 0, 6, 10) : new Thickness(6, 0, 0, 10)
        };

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var iconText = new TextBlock
        {
            Text = icon,
            FontFamily = new FontFamily("Segoe UI Emoji, Segoe UI Symbol"),
            FontSize = 22,
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Top
        };
        grid.Children.Add(iconText);

        var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        titleRow.Children.Add(new TextBlock { Text = title, FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
        titleRow.Children.Add(new Border
        {
            Background = isOn ? (Brush)FindResource("AccentBadgeBrush") : new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
            BorderBrush = isOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock { Text = status, FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = isOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush") }
        });
        textStack.Children.Add(titleRow);
        textStack.Children.Add(new TextBlock { Text = desc, FontSize = 11, TextWrapping = TextWrapping.Wrap, Foreground = (Brush)FindResource("TextSecondaryBrush") });
        Grid.SetColumn(textStack, 1);
        grid.Children.Add(textStack);

        var controls = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
        if (extra != null) controls.Children.Add(extra);
        var toggle = new CheckBox { Style = (Style)FindResource("ObsidianToggleSwitch"), IsChecked = isOn, VerticalAlignment = VerticalAlignment.Center, Cursor = System.Windows.Input.Cursors.Hand };
        toggle.Click += async (_, _) =>
        {
            toggle.IsEnabled = false;
            try
            {
                await onToggle();
            }
            catch (Exception ex)
            {
                ShowNotification($"{title}: {ex.Message}", false);
            }
            finally
            {
                toggle.IsEnabled = true;
            }
        };
        controls.Children.Add(toggle);
        Grid.SetColumn(controls, 2);
        grid.Children.Add(controls);

        card.Child = grid;
        return card;
    }

    private Task SaveAppSettingsAsync() => appSettings.SaveAsync();

    /// <summary>
    /// Brings the top-bar polling and the Game Booster in line with their settings.
    /// </summary>
    private void ApplyMonitoringSettings()
    {
        if (appSettings.EnableHardwareMonitoring)
        {
            hardwareTimer.Start();
            UpdateHardwareHud();
        }
        else
        {
            hardwareTimer.Stop();
            if (cpuLiveValueText != null) cpuLiveValueText.Text = "OFF";
            if (ramLiveValueText != null) ramLiveValueText.Text = "OFF";
            if (gpuTempText != null) gpuTempText.Text = "OFF";
        }

        gameBoosterService.IsEnabled = appSettings.EnableGameBooster;
        if (!appSettings.EnableGameBooster) gameBoosterService.Deactivate();
        // The Game Booster tab is listed only while the booster is on.
        BuildNavigation();
    }

    /// <summary>The sidebar lists the AI tab only while EnableAiAssistant is on.</summary>
    private void ApplyAiAssistantVisibilityState() => BuildNavigation();

    /// <summary>
    /// "Right" puts the sidebar in the right-hand column and the page on the left; anything else
    /// restores the standard left sidebar. The overlays span both columns either way.
    /// </summary>
    private void ApplyLayoutPosition(string side)
    {
        bool right = side.Equals("Right", StringComparison.OrdinalIgnoreCase);
        RootLayoutGrid.ColumnDefinitions[0].Width = right ? new GridLength(1, GridUnitType.Star) : new GridLength(250);
        RootLayoutGrid.ColumnDefinitions[1].Width = right ? new GridLength(250) : new GridLength(1, GridUnitType.Star);
        Grid.SetColumn(SidebarBorder, right ? 1 : 0);
        Grid.SetColumn(MainContentGrid, right ? 0 : 1);
        SidebarBorder.BorderThickness = right ? new Thickness(1, 0, 0, 0) : new Thickness(0, 0, 1, 0);
    }

    /// <summary>
    /// Saves the icon choice and shows it on the window, the tray and the desktop shortcut.
    /// </summary>
    private void UpdateAppIcon(string choice)
    {
        appSettings.AppIconChoice = choice;
        appSettings.Save();
        string iconPath = ApplyAppIcon(choice);

        string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Planet Tweaks.lnk");
        if (!File.Exists(shortcut) || !File.Exists(iconPath)) return;
        // Single quotes in the paths are doubled for the PowerShell string literals.
        string script = $"$s = (New-Object -ComObject WScript.Shell).CreateShortcut('{shortcut.Replace("'", "''")}'); " +
                        $"$s.IconLocation = '{iconPath.Replace("'", "''")},0'; $s.Save()";
        try
        {
            var info = new ProcessStartInfo("powershell.exe") { CreateNoWindow = true, UseShellExecute = false };
            info.ArgumentList.Add("-NoProfile");
            info.ArgumentList.Add("-Command");
            info.ArgumentList.Add(script);
            Process.Start(info);
        }
        catch (Exception ex)
        {
            ShowNotification($"Desktop shortcut icon not changed: {ex.Message}", false);
        }
    }

    /// <summary>
    /// Sets the window and tray icon: the classic emblem for "Classic", the TT art for any other
    /// choice. Returns the icon file's path.
    /// </summary>
    private string ApplyAppIcon(string choice)
    {
        string iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", choice == "Classic" ? "planet_classic.ico" : "planet_tt.ico");
        if (!File.Exists(iconPath)) return iconPath;
        Icon = BitmapFrame.Create(new Uri(iconPath));
        if (trayIcon != null) trayIcon.Icon = new System.Drawing.Icon(iconPath);
        return iconPath;
    }
}
