/*
 * Runs the bottom Studio drawer of the main window. A drag grip resizes the drawer, and customize
 * mode shows and hides it together with the bottom dock bar. A mode string ("colors", "tabs",
 * "presets", "vault") picks which studio panel is drawn. The three resize handlers share
 * _isResizingDrawer, the start point and the start height. The height goes into
 * appSettings.StudioDrawerHeight on each move but is saved only on mouse up. Entering customize
 * mode reapplies that height before opening the drawer, and the mode buttons, OpenStudioDrawer and
 * the reset all render through SwitchStudioMode, which records _currentStudioMode so later reopens
 * return to the same panel.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using planet_tweaks.Services;
using WinForms = System.Windows.Forms;
using RegistryHive = Microsoft.Win32.RegistryHive;
using RegistryKey = Microsoft.Win32.RegistryKey;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    private void DrawerResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // MouseMove reads the flag, start point and start height set here. Capturing the mouse
        // keeps move and up events coming to the grip after the pointer leaves it. Marking the
        // event handled stops it from reaching parent handlers.
        _isResizingDrawer = true;
        _drawerResizeStartPoint = e.GetPosition(this);
        // ActualHeight is 0 before the first layout pass, so the declared Height is used instead.
        // That value can be NaN when the panel is auto-sized, which is why the check below falls
        // back to 480.
        _drawerStartHeight = StudioDrawerPanel.ActualHeight > 0 ? StudioDrawerPanel.ActualHeight : StudioDrawerPanel.Height;
        if (double.IsNaN(_drawerStartHeight) || _drawerStartHeight <= 0)
        {
            _drawerStartHeight = 480;
        }
        ((UIElement)sender).CaptureMouse();
        e.Handled = true;
    }

    private void DrawerResizeGrip_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_isResizingDrawer)
        {
            return;
        }

        Point currentPoint = e.GetPosition(this);
        // Dragging upward lowers Y, so the delta is positive and the drawer grows. For example,
        // with a start height of 480, a start Y of 600 and a current Y of 500, the target is 580.
        // In a 600-tall window the maximum is 510, so the height becomes 510.
        double deltaY = _drawerResizeStartPoint.Y - currentPoint.Y;
        double minHeight = 220;
        // The 320 floor keeps the maximum above the 220 minimum even when the window is very
        // short.
        double maxHeight = Math.Max(320, ActualHeight - 90);
        double targetHeight = Math.Clamp(_drawerStartHeight + deltaY, minHeight, maxHeight);

        StudioDrawerPanel.Height = targetHeight;
        appSettings.StudioDrawerHeight = targetHeight;
    }

    private void DrawerResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_isResizingDrawer)
        {
            _isResizingDrawer = false;
            ((UIElement)sender).ReleaseMouseCapture();
            // The save task is not awaited, so the handler returns before the settings are
            // written.
            appSettings.SaveAsync();
            e.Handled = true;
        }
    }

    public void EnterCustomizeMode(string initialMode = "tabs")
    {
        _isCustomizeModeActive = true;
        StudioBottomDockBar.Visibility = Visibility.Visible;
        CustomizeTabsBtnText.Text = "Exit Customize";
        CustomizeTabsBtn.Background = (System.Windows.Media.Brush)FindResource("AccentBadgeBrush");
        CustomizeTabsBtn.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush");

        // A stored height is reused only if it is at least the drag minimum of 220, so an unset
        // value such as 0 leaves the panel's height alone. It is capped against the current window
        // height, as in MouseMove.
        if (appSettings.StudioDrawerHeight >= 220)
        {
            StudioDrawerPanel.Height = Math.Min(appSettings.StudioDrawerHeight, Math.Max(320, ActualHeight - 90));
        }

        OpenStudioDrawer(initialMode);
        UpdateBottomBarStatus();
    }

    public void ExitCustomizeMode()
    {
        _isCustomizeModeActive = false;
        CloseStudioDrawer();
        StudioBottomDockBar.Visibility = Visibility.Collapsed;
        CustomizeTabsBtnText.Text = "Customize";
        CustomizeTabsBtn.Background = (System.Windows.Media.Brush)FindResource("SidebarBrush");
        CustomizeTabsBtn.BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush");
    }

    public void ToggleCustomizeMode(string initialMode = "tabs")
    {
        // Both conditions must hold to exit. If the customize flag is set but the drawer was
        // closed, this path re-enters customize mode instead.
        if (_isCustomizeModeActive && StudioDrawerPanel.Visibility == Visibility.Visible)
        {
            ExitCustomizeMode();
        }
        else
        {
            EnterCustomizeMode(initialMode);
        }
    }

    private void StudioDrawerDockBtn_Click(object sender, MouseButtonEventArgs e)
    {
        ToggleStudioDrawer();
    }

    private void ToggleStudioDrawer(string? initialMode = null)
    {
        bool isOpen = StudioDrawerPanel.Visibility == Visibility.Visible;
        // If a mode is given while the drawer is open, the drawer switches to that mode instead of
        // closing.
        if (isOpen && initialMode is null)
        {
            ExitCustomizeMode();
        }
        else
        {
            // With no mode given, the drawer reopens on the panel that was last shown.
            EnterCustomizeMode(initialMode ?? _currentStudioMode);
        }
    }

    private void OpenStudioDrawer(string mode)
    {
        _currentStudioMode = mode;
        StudioDrawerPanel.Visibility = Visibility.Visible;
        StudioDrawerDockBtnText.Text = "Studio Drawer ▲";
        SwitchStudioMode(mode);
    }

    private void CloseStudioDrawer()
    {
        StudioDrawerPanel.Visibility = Visibility.Collapsed;
        StudioDrawerDockBtnText.Text = "Studio Drawer";
    }

    private void StudioDrawerClose_Click(object sender, RoutedEventArgs e)
    {
        ExitCustomizeMode();
    }

    private void BottomQuickColorBtn_Click(object sender, RoutedEventArgs e)
    {
        // Calling OpenStudioDrawer directly leaves _isCustomizeModeActive and the customize button
        // styling as they are.
        OpenStudioDrawer("colors");
    }

    private void BottomQuickTabsBtn_Click(object sender, RoutedEventArgs e)
    {
        OpenStudioDrawer("tabs");
    }

    private void BottomStudioWindowBtn_Click(object sender, RoutedEventArgs e)
    {
        OpenStudioWindow();
    }

    private async void StudioResetDefaults_Click(object sender, RoutedEventArgs e)
    {
        // CustomBackgroundColor is not cleared here, so the status bar can still report a custom
        // canvas after the reset.
        appSettings.CustomTabOrder.Clear();
        appSettings.TabCategoryAssignments.Clear();
        appSettings.CustomAccentColor = string.Empty;
        await appSettings.SaveAsync();
        // The current theme (or "mocha" if there is none) is applied again so its resources
        // replace the cleared custom accent.
        themeManager.ApplyTheme(themeManager.CurrentTheme?.Id ?? "mocha", this.Resources);
        BuildNavigation();
        UpdateBottomBarStatus();
        ShowNotification("🔄 Workspace & color studio reset to esports defaults.", success: true);
        // Redraws the open panel so it shows the reset values.
        SwitchStudioMode(_currentStudioMode);
    }

    private void StudioModeColors_Click(object sender, MouseButtonEventArgs e)
    {
        SwitchStudioMode("colors");
    }

    private void StudioModeTabs_Click(object sender, MouseButtonEventArgs e)
    {
        SwitchStudioMode("tabs");
    }

    private void StudioModePresets_Click(object sender, MouseButtonEventArgs e)
    {
        SwitchStudioMode("presets");
    }

    private void StudioModeVault_Click(object sender, MouseButtonEventArgs e)
    {
        SwitchStudioMode("vault");
    }

    private void HighlightStudioNavBtn(string mode)
    {
        void setBtn(Border btn, bool active)
        {
            // Inactive buttons get a fixed dark brush, not a themed resource, so they don't follow
            // theme changes.
            btn.Background = active ? (System.Windows.Media.Brush)FindResource("AccentBadgeBrush") : new SolidColorBrush(System.Windows.Media.Color.FromRgb(14, 18, 30));
            btn.BorderBrush = active ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("CardBorderBrush");
        }

        setBtn(StudioModeColorsBtn, mode == "colors");
        setBtn(StudioModeTabsBtn, mode == "tabs");
        setBtn(StudioModePresetsBtn, mode == "presets");
        setBtn(StudioModeVaultBtn, mode == "vault");
    }

    private void SwitchStudioMode(string mode)
    {
        _currentStudioMode = mode;
        HighlightStudioNavBtn(mode);
        // An unknown mode leaves every nav button unhighlighted and keeps the breadcrumb and panel
        // content as they were.
        switch (mode)
        {
            case "colors":
                StudioDrawerBreadcrumb.Text = "Studio > Custom Color Studio";
                RenderStudioColorMixer();
                break;
            case "tabs":
                StudioDrawerBreadcrumb.Text = "Studio > Tab & Category Builder";
                // The returned task is discarded, so its exceptions are not observed here.
                _ = RenderStudioTabBuilderAsync();
                break;
            case "presets":
                StudioDrawerBreadcrumb.Text = "Studio > Esports Color Presets";
                RenderStudioThemePresets();
                break;
            case "vault":
                StudioDrawerBreadcrumb.Text = "Studio > Hidden Tabs Vault";
                RenderStudioHiddenVault();
                break;
        }
    }

    private void UpdateBottomBarStatus()
    {
        try
        {
            // FindResource throws when the key is missing. The empty catch below then leaves the
            // status text unchanged.
            BottomAccentDot.Fill = (System.Windows.Media.Brush)FindResource("AccentBrush");
            // Either custom value marks the palette as custom, and whichever value is blank is
            // labeled "Stock".
            bool hasCustom = !string.IsNullOrWhiteSpace(appSettings.CustomAccentColor) || !string.IsNullOrWhiteSpace(appSettings.CustomBackgroundColor);
            if (hasCustom)
            {
                string accentLabel = string.IsNullOrWhiteSpace(appSettings.CustomAccentColor) ? "Stock" : appSettings.CustomAccentColor.ToUpperInvariant();
                string bgLabel = string.IsNullOrWhiteSpace(appSettings.CustomBackgroundColor) ? "Stock" : appSettings.CustomBackgroundColor.ToUpperInvariant();
                BottomStatusAccentText.Text = $"Palette: Custom (Accent: {accentLabel} · Canvas: {bgLabel}) Active";
            }
            else
            {
                BottomStatusAccentText.Text = $"Palette: {themeManager.CurrentTheme?.Name ?? "Cyber Accent"} Active";
            }
        }
        catch
        {
        }
    }

    private void OpenStudioWindow()
    {
        try
        {
            // The studio window runs this callback to refresh the navigation, the status bar and
            // the open drawer panel. The Customize Tabs page is redrawn only when it is the
            // selected category.
            var studio = new WorkspaceStudioWindow(this, appSettings, themeManager, async () =>
            {
                BuildNavigation();
                UpdateBottomBarStatus();
                SwitchStudioMode(_currentStudioMode);
                if (selectedCategory == "📐 Customize Tabs")
                {
                    await RenderCustomizeTabsAsync();
                }
            })
            {
                Owner = this
            };
            // ShowDialog blocks until the studio window closes.
            studio.ShowDialog();
        }
        catch (Exception)
        {
            // Any exception while building or showing the window falls back to opening the drawer
            // on the current mode.
            ShowNotification("Opened in bottom Studio Drawer.", success: true);
            OpenStudioDrawer(_currentStudioMode);
        }
    }
}
