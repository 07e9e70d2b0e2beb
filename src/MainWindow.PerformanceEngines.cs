/*
 * Builds the performance and modules page by appending a status banner and two titled two-column
 * grids of toggle cards to ContentPanel. Each card comes from CreateFeatureCard, which takes the
 * current on/off state, a badge text chosen from it, and an async handler. Every handler reads the
 * live state rather than the value captured at render time, changes it, and then calls
 * RenderSettings so the whole page is rebuilt with the new state. Most handlers persist through
 * SaveAppSettingsAsync before applying the change; a few hand the work to a dedicated toggle
 * method instead.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Management;
using Microsoft.Win32;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Adds its elements to ContentPanel without clearing it first, so anything already in the
        /// panel stays above the banner; the three sections appear in the order they are added.
        /// </summary>
        private void RenderPerformanceEngines()
        {
            // Sets the attached Row and Column on the card and then adds it to the grid's
            // children, so one call both positions and attaches a card.
            void PlaceInGrid(Grid grid, Border card, int row, int col)
            {
                Grid.SetRow(card, row);
                Grid.SetColumn(card, col);
                grid.Children.Add(card);
            }

            // Both hook flags are read once per render; the banner reflects them only as of this
            // call and changes only when the page is rebuilt.
            bool hookActive = Infrastructure.FastInputService.IsHookActive;
            bool mouseHookActive = Infrastructure.FastInputService.IsMouseHookActive;

            // The border takes the accent brush while the keyboard hook is active and a fixed
            // green when it is not, which matches the headline colour chosen below.
            Border zeroBanner = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = hookActive ? (Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromRgb(34, 197, 94)),
                BorderThickness = new Thickness(1.2),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 16)
            };
            
            Grid zeroGrid = new Grid();
            zeroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            zeroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            
            StackPanel zeroInfo = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The mouse hook state is shown only inside the hook-active text; when the keyboard
            // hook is inactive the single "pure native" message is shown whatever the mouse flag
            // says.
            zeroInfo.Children.Add(new TextBlock
            {
                Text = hookActive ? "⚡ Low-Level Input Hook: ACTIVE  ·  Mouse Aim Hook: " + (mouseHookActive ? "ACTIVE" : "0.00ms DETACHED") : "✓ 0.00ms PURE NATIVE MODE — All Windows Input Hooks Completely Detached",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = hookActive ? (Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromRgb(74, 222, 128))
            });
            zeroInfo.Children.Add(new TextBlock
            {
                Text = "Turn off any engine you aren't using right here. Disabled engines detach their hooks and timers immediately for 0.00ms / 0.0% CPU overhead.",
                FontSize = 11.5,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 3, 14, 0)
            });
            
            // Column 0 is the star column, so the text takes the leftover width and wraps, while
            // the button in the Auto column keeps its natural size.
            Grid.SetColumn(zeroInfo, 0);
            zeroGrid.Children.Add(zeroInfo);
            
            // The tooltip text describes the button's effect; what the click actually does is
            // decided entirely by ZeroOverheadTrim_Click.
            Button zeroRamButton = new Button
            {
                Content = "⚡ Enable Zero-Overhead Trim",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("AccentBrush"),
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Padding = new Thickness(14, 8, 14, 8),
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.Hand,
                ToolTip = "Pauses Top-Bar CPU/RAM polling, Voice Assistant, and Screenshot Auto-Saver while keeping your tweaks active"
            };
            // The lambda forwards the sender and event args unchanged, and this handler does not
            // redraw the page itself.
            zeroRamButton.Click += (s, e) => ZeroOverheadTrim_Click(s, e);
            
            Grid.SetColumn(zeroRamButton, 1);
            zeroGrid.Children.Add(zeroRamButton);
            
            zeroBanner.Child = zeroGrid;
            ContentPanel.Children.Add(zeroBanner);

            ContentPanel.Children.Add(new TextBlock
            {
                Text = "⚡ Input Hooks & Latency Engines",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(2, 0, 0, 8)
            });

            // Two equal star columns give each card half the width; the bottom margin separates
            // this grid from the next section header.
            Grid engGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            engGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            engGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            // Three Auto rows hold the six cards placed below as rows 0 to 2 by columns 0 and 1.
            for (int i = 0; i < 3; i++) engGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The integer passed to CreateFeatureCard just before the trailing null matches the
            // card's column in every call on this page.
            bool snapOn = SnapTapService.Instance.Config.IsEnabled;
            PlaceInGrid(engGrid, CreateFeatureCard("⚡", "Snap Tap / SOCD Movement", "Instant A/D counter-strafe priority. Unhooks cleanly when turned OFF.", snapOn ? "HOOK ACTIVE" : "0.00ms OFF", snapOn, async () => {
                // The live config, not the captured snapOn, is handed on, so quick repeated clicks
                // stay consistent even if the page has not redrawn yet.
                await SnapTap_Click(SnapTapService.Instance.Config.IsEnabled);
                // The page is redrawn with its header so every card and the banner reflect the
                // state that was just changed.
                RenderSettings();
            }, 0, null), 0, 0);

            bool remapOn = KeyboardManagerService.Instance.IsEnabled;
            // As with Snap Tap, the live IsEnabled value is passed, not the captured remapOn.
            PlaceInGrid(engGrid, CreateFeatureCard("⌨️", "Key & Media Remapper Hook", "Runs live key & media transport binds. Detaches hook when OFF.", remapOn ? "HOOK ACTIVE" : "0.00ms OFF", remapOn, async () => {
                await KeyRemapper_Click(KeyboardManagerService.Instance.IsEnabled);
                RenderSettings();
            }, 1, null), 0, 1);

            bool macroOn = appSettings.EnableMacroEngine;
            // The macro and crosshair handlers take no argument, so each toggle method reads and
            // flips the setting itself.
            PlaceInGrid(engGrid, CreateFeatureCard("🎯", "Native Macro Engine", "Powers Drag Edit, Elevator 90s & Edit Reset. Disposes hooks when OFF.", macroOn ? "READY" : "0.00ms OFF", macroOn, async () => {
                await ToggleMacroEngine_Click();
                RenderSettings();
            }, 0, null), 1, 0);

            bool crosshairOn = appSettings.EnableCrosshairOverlay;
            PlaceInGrid(engGrid, CreateFeatureCard("➕", "Custom Crosshair Overlay", "Click-through reticle overlay. Destroys window for 0% GPU when OFF.", crosshairOn ? "READY" : "0% GPU OFF", crosshairOn, async () => {
                await ToggleCrosshairOverlay_Click();
                RenderSettings();
            }, 1, null), 1, 1);

            bool hardwareOn = appSettings.EnableHardwareMonitoring;
            // The setting is flipped in memory, saved, and only then applied with
            // ApplyMonitoringSettings, so the saved file and the running monitors both follow the
            // new value before the redraw.
            PlaceInGrid(engGrid, CreateFeatureCard("📊", "Top-Bar CPU & RAM Live HUD", "Polls live CPU & RAM percentages in top bar. 0.0% CPU when OFF.", hardwareOn ? "POLLING" : "0.0% CPU", hardwareOn, async () => {
                appSettings.EnableHardwareMonitoring = !appSettings.EnableHardwareMonitoring;
                await SaveAppSettingsAsync();
                ApplyMonitoringSettings();
                RenderSettings();
            }, 0, null), 2, 0);

            bool gameBoosterOn = appSettings.EnableGameBooster;
            // This card shares ApplyMonitoringSettings with the hardware HUD card, so toggling
            // either one re-applies the monitoring configuration as a whole.
            PlaceInGrid(engGrid, CreateFeatureCard("🚀", "Game Booster & Process Table", "Enables Task Manager process table & safe background RAM trimmer.", gameBoosterOn ? "ACTIVE" : "HIDDEN", gameBoosterOn, async () => {
                appSettings.EnableGameBooster = !appSettings.EnableGameBooster;
                await SaveAppSettingsAsync();
                ApplyMonitoringSettings();
                RenderSettings();
            }, 1, null), 2, 1);

            ContentPanel.Children.Add(engGrid);

            ContentPanel.Children.Add(new TextBlock
            {
                Text = "🛠️ Startup & Optional App Modules",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(2, 4, 0, 8)
            });

            // The same layout as the engine grid: two equal columns and three Auto rows for six
            // cards.
            Grid appGrid = new Grid();
            appGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            appGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (int i = 0; i < 3; i++) appGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            bool startupOn = Infrastructure.StartupService.IsEnabled();
            // The badge and the toggle both query StartupService directly rather than appSettings,
            // so the card reflects the system's startup registration.
            PlaceInGrid(appGrid, CreateFeatureCard("🚀", "Run on Windows Startup", "Launches Planet Tweaks automatically on Windows login with admin rights.", startupOn ? "AUTO-BOOT" : "MANUAL", startupOn, async () => {
                // The new state is the inverse of a fresh query, not of startupOn, and it is
                // passed together with the current LaunchAsAdmin value. Unlike the other cards, no
                // SaveAppSettingsAsync call is made here.
                bool newState = !Infrastructure.StartupService.IsEnabled();
                Infrastructure.StartupService.SetEnabled(newState, appSettings.LaunchAsAdmin);
                RenderSettings();
            }, 0, null), 0, 0);

            // The button is only built here and passed to the AI card as its last argument; every
            // other card passes null in that slot.
            Button aiStudioButton = new Button
            {
                Content = "Studio ↗",
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 8, 0),
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("AccentBrush"),
                FontWeight = FontWeights.SemiBold,
                FontSize = 10.5,
                Cursor = Cursors.Hand
            };
            // Clicking it runs ToggleAiAssistantRoute_Click, which is separate from the card's own
            // toggle handler.
            aiStudioButton.Click += ToggleAiAssistantRoute_Click;

            bool aiOn = appSettings.EnableAiAssistant;
            PlaceInGrid(appGrid, CreateFeatureCard("🪐", "Planet Nova AI Assistant", "Shows the Planet Nova AI coaching & PC repair tab in your sidebar.", aiOn ? "ENABLED" : "0 MB OFF", aiOn, async () => {
                // After saving, ApplyAiAssistantVisibilityState is called so the change to the
                // sidebar tab shows up right away.
                appSettings.EnableAiAssistant = !appSettings.EnableAiAssistant;
                await SaveAppSettingsAsync();
                ApplyAiAssistantVisibilityState();
                RenderSettings();
            }, 1, aiStudioButton), 0, 1);

            bool voiceOn = appSettings.EnableVoiceAssistant;
            PlaceInGrid(appGrid, CreateFeatureCard("🎙️", "Nova AI Voice Replies", "Speaks AI responses out loud when ON, or keeps chat 100% silent when OFF.", voiceOn ? "VOICE ON" : "SILENT", voiceOn, async () => {
                // The voice, notification and welcome cards only flip and save their setting, with
                // no apply call here, so the new value takes effect wherever that setting is next
                // read.
                appSettings.EnableVoiceAssistant = !appSettings.EnableVoiceAssistant;
                await SaveAppSettingsAsync();
                RenderSettings();
            }, 0, null), 1, 0);

            bool screenshotOn = appSettings.AutoSaveScreenshots;
            PlaceInGrid(appGrid, CreateFeatureCard("📸", "PrtScn Screenshot Auto-Save", "Automatically saves PrintScreen captures to Pictures/Screenshots.", screenshotOn ? "ACTIVE" : "OFF", screenshotOn, async () => {
                // The toggle also attaches or detaches the clipboard listener, so the change takes
                // effect without a restart.
                await ToggleAutoScreenshot_Click();
                RenderSettings();
            }, 1, null), 1, 1);

            bool notifyOn = appSettings.EnableWindowsNotifications;
            PlaceInGrid(appGrid, CreateFeatureCard("🔔", "Outside Desktop Notifications", "Displays Windows toast alerts when Planet Tweaks is in the background.", notifyOn ? "ACTIVE" : "QUIET", notifyOn, async () => {
                appSettings.EnableWindowsNotifications = !appSettings.EnableWindowsNotifications;
                await SaveAppSettingsAsync();
                RenderSettings();
            }, 0, null), 2, 0);

            bool welcomeOn = appSettings.ShowWelcomeOnStartup;
            PlaceInGrid(appGrid, CreateFeatureCard("👋", "Startup Welcome Screen", "Shows the quick overview card when Planet Tweaks opens.", welcomeOn ? "SHOWN" : "SKIPPED", welcomeOn, async () => {
                appSettings.ShowWelcomeOnStartup = !appSettings.ShowWelcomeOnStartup;
                await SaveAppSettingsAsync();
                RenderSettings();
            }, 1, null), 2, 1);

            // The app grid is added last, so it ends up at the bottom of the page.
            ContentPanel.Children.Add(appGrid);
        }
    }
}
