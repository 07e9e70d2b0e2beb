/*
 * Builds, in code, parts of the main window's random-tweaks area, and tears down the anti-ghosting
 * tester when that area changes. RenderRandomTweaksView fills ContentPanel in a fixed order: it
 * adds a header, then the watchdog card, then one card for each selected tweak. The watchdog
 * card's buttons run an integrity scan through the watchdog service, or write mouse registry
 * values on a worker thread. The panic card reads appSettings once to pick its look and hands its
 * live controls to the key-recording and clearing methods. OpenRandomSubTabAsync calls
 * CleanupAntiGhostingTester before it navigates, so the tester's timer, key subscription and flag
 * are reset before the new view renders.
 */
#pragma warning disable IDE1006

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using planet_tweaks.Services;
using planet_tweaks.Infrastructure;
using planet_tweaks.Domain;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using DataObject = System.Windows.DataObject;
using DragEventArgs = System.Windows.DragEventArgs;
using FlowDirection = System.Windows.FlowDirection;
using Button = System.Windows.Controls.Button;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragDrop = System.Windows.DragDrop;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Size = System.Windows.Size;
using Thickness = System.Windows.Thickness;
using TextBox = System.Windows.Controls.TextBox;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Window = System.Windows.Window;
using WindowState = System.Windows.WindowState;
using FontFamily = System.Windows.Media.FontFamily;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Creates a new card with new handlers on each call; it holds no state beyond the closures
    /// over its own buttons, so the caller only has to add the returned Border to the visual tree.
    /// </summary>
    private Border CreateTweakWatchdogHeroCard()
    {
        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 16)
        };

        var stack = new StackPanel();

        // Column 0 is star-sized, so the badge and title take the remaining width, and column 1
        // sizes to the queue text and sits at the right edge.
        var header = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var leftStack = new StackPanel { Orientation = Orientation.Horizontal };
        // The badge fill uses alpha 35 of 255 (about 14% opacity) over the same RGB as its solid
        // border, which gives a tinted pill outline.
        leftStack.Children.Add(new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(35, 16, 185, 129)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(7, 2, 7, 2),
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = "🛡️ 60-MIN WATCHDOG ACTIVE",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153))
            }
        });
        leftStack.Children.Add(new TextBlock
        {
            Text = "Auto-Reapply Integrity Watchdog & 1:1 Mouse Lock",
            FontSize = 14.5,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center
        });
        Grid.SetColumn(leftStack, 0);
        header.Children.Add(leftStack);

        // The text is fixed when the card is built; nothing in this method updates it from the
        // service's scan results.
        var queueStatus = new TextBlock
        {
            Text = "Queue Target: 0 (Zero-Delay)",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("AccentBrush"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(queueStatus, 1);
        header.Children.Add(queueStatus);

        stack.Children.Add(header);

        stack.Children.Add(new TextBlock
        {
            Text = "Runs on app startup and every 60 minutes in the background. Silently re-enforces your 0-delay Mouse Packet Queue (restoring any 100/64 reverts back to 0), locks Windows 6/11 1:1 true raw mouse sensitivity, and prevents Windows updates from unapplying your tweaks.",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 14)
        });

        var btnPanel = new WrapPanel { Orientation = Orientation.Horizontal };

        var scanBtn = new Button
        {
            Content = "🔍 Run Integrity Scan Now",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Padding = new Thickness(16, 7, 16, 7),
            Margin = new Thickness(0, 0, 10, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The button is disabled while the scan is awaited so repeated clicks cannot start
        // overlapping scans. No try/finally wraps the await, so the button is re-enabled and
        // relabelled only when the scan returns normally.
        scanBtn.Click += async (_, _) =>
        {
            scanBtn.IsEnabled = false;
            scanBtn.Content = "⏳ Scanning Registry...";
            // The tuple is deconstructed. The first two counts drive the message below, and the
            // boolean argument is passed as given.
            var (checked_, fixed_, results) = await planet_tweaks.Services.TweakWatchdogService.Instance.EnforceWatchdogRulesAsync(false);
            scanBtn.IsEnabled = true;
            scanBtn.Content = "🔍 Run Integrity Scan Now";
            // Chooses the message by the fixed count. For example, checked 12 with fixed 3 gives
            // "Checked 12 settings — restored 3 reverted tweaks", while fixed 0 gives "All 12
            // settings are 100% active".
            string msg = fixed_ > 0 ? $"✓ Watchdog scan complete! Checked {checked_} settings — restored {fixed_} reverted tweaks back to 0/optimized!" : $"✓ Watchdog scan complete! All {checked_} settings are 100% active and locked in.";
            ShowNotification(msg, true);
        };
        btnPanel.Children.Add(scanBtn);

        var calibBtn = new Button
        {
            Content = "🎯 1-Click 1:1 Mouse Calibration",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 7, 14, 7),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        calibBtn.Click += async (_, _) =>
        {
            calibBtn.IsEnabled = false;
            calibBtn.Content = "⏳ Calibrating...";
            // The registry writes run on a pool thread so the UI stays responsive. The lambda
            // catches every exception itself and returns null or the first error message, so the
            // await always completes.
            string? calibrationError = await Task.Run(() =>
            {
                // Each hive is written in its own try, so a denied HKLM write (no elevation) does
                // not skip the HKCU values; the first error is reported instead of the success.
                string? error = null;
                try
                {
                    // CreateSubKey opens the key if it exists or creates it, with write access.
                    // The null-conditional on the next line skips the write if no key object comes
                    // back.
                    using var mouKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\mouclass\Parameters", true);
                    // The queue size is stored as a DWORD with value 0, the same value the success
                    // message reports.
                    mouKey?.SetValue("MouseDataQueueSize", 0, RegistryValueKind.DWord);
                }
                catch (Exception ex) { error = ex.Message; }
                try
                {
                    using var mcKey = Registry.CurrentUser.CreateSubKey("Control Panel\\Mouse", true);
                    if (mcKey != null)
                    {
                        // The four Control Panel\Mouse values are written as REG_SZ strings, not
                        // numbers, matching RegistryValueKind.String. They are set only when the
                        // key opened.
                        mcKey.SetValue("MouseSensitivity", "10", RegistryValueKind.String);
                        mcKey.SetValue("MouseSpeed", "0", RegistryValueKind.String);
                        mcKey.SetValue("MouseThreshold1", "0", RegistryValueKind.String);
                        mcKey.SetValue("MouseThreshold2", "0", RegistryValueKind.String);
                    }
                }
                catch (Exception ex) { error ??= ex.Message; }
                return error;
            });
            // The button is restored before the outcome is checked, so it comes back both after a
            // failure and after success.
            calibBtn.IsEnabled = true;
            calibBtn.Content = "🎯 1-Click 1:1 Mouse Calibration";
            // On any error the failure notification replaces the success one, and the handler
            // returns early.
            if (calibrationError is not null)
            {
                ShowNotification($"Mouse calibration incomplete: {calibrationError}", false);
                return;
            }
            ShowNotification("✓ Mouse calibrated: MouseDataQueueSize = 0 (Zero-Delay) & Windows Sensitivity 10 (6/11 Raw 1:1)!", true);
        };
        btnPanel.Children.Add(calibBtn);

        stack.Children.Add(btnPanel);
        card.Child = stack;
        return card;
    }

    /// <summary>
    /// The method is async void, so callers cannot await it. Each tweak card is awaited in turn,
    /// which keeps the cards in list order below the header and the watchdog card.
    /// </summary>
    private async void RenderRandomTweaksView()
    {
        // Clearing first makes each render replace the previous content instead of appending to
        // it.
        ContentPanel.Children.Clear();

        ContentPanel.Children.Add(CreateRandomBackHeader(
            "⚡ Chris Titus, Hone & ExitLag Esports Tweaks",
            "RANDOM TWEAKS VAULT",
            "Curated registry & system optimizations from Chris Titus WinUtil, Hone, and ExitLag for max FPS, zero stutter, and ultra-responsive input."));

        ContentPanel.Children.Add(CreateTweakWatchdogHeroCard());

        // Category matching uses ==, so it is ordinal and case-sensitive.
        var titusCategoryTweaks = tweakManager.Tweaks.Where(t => t.Category == "Random Tweaks").ToList();

        // Titles here match regardless of case because of the OrdinalIgnoreCase comparer.
        var curatedTitles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Disable Windows Copilot",
            "Bandwidth Stealing Shutoff (Delivery Optimization P2P)",
            "Disable Consumer Features & Ads",
            "Show File Extensions",
            "Enable Win32 Long Paths",
            "Disable Web Search in Start Menu",
            "Disable Sticky Keys & 5x Shift Popups",
            "Disable Activity History Tracking",
            "Disable Diagnostic Data Service",
            "Fast Startup (Hiberboot)",
            "Disable Windows Recall Snapshot Tracking"
        };

        // A tweak is selected by its title in the curated set, or by an Id containing either
        // substring. The string Contains checks are ordinal and case-sensitive.
        var otherLabsTweaks = tweakManager.Tweaks.Where(t =>
            curatedTitles.Contains(t.Title) ||
            t.Id.Contains("telemetry") ||
            t.Id.Contains("copilot")).ToList();

        // DistinctBy keeps the first item for each Id, so a tweak found in both lists keeps its
        // place from the category list. For example, category [A, B] plus other [A, C] gives A, B,
        // C.
        var combined = titusCategoryTweaks.Concat(otherLabsTweaks).DistinctBy(t => t.Id).ToList();

        foreach (var tweak in combined)
        {
            await AddTemplateTweakCardAsync(tweak);
        }
    }

    /// <summary>
    /// Builds the panic-key card; its border, readout text, colours and button caption are chosen
    /// once, from the settings at build time.
    /// </summary>
    private Border CreateEmergencyPanicSafetyCard()
    {
        // A key counts as assigned only if the feature is enabled, the key is not blank and it is
        // not "None" in any case. For example, EnablePanicKey true with PanicKey "none" shows
        // "[Disabled]", a CardBorderBrush border and "🎯 Set Panic Key".
        bool isAssigned = appSettings.EnablePanicKey && !string.IsNullOrWhiteSpace(appSettings.PanicKey) && !appSettings.PanicKey.Equals("None", StringComparison.OrdinalIgnoreCase);

        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = isAssigned ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 15, 18, 15),
            Margin = new Thickness(0, 0, 0, 16)
        };

        // Same two-column layout as the watchdog header: the text takes the star column and the
        // buttons sit in the auto column on the right.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var leftStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        titleRow.Children.Add(new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(40, 239, 68, 68)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(7, 2, 7, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock
            {
                Text = "🛑 INPUT SAFETY",
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(252, 165, 165))
            }
        });
        titleRow.Children.Add(new TextBlock
        {
            Text = "Emergency Panic Killswitch & Stuck-Key Recovery",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            VerticalAlignment = VerticalAlignment.Center
        });
        leftStack.Children.Add(titleRow);

        leftStack.Children.Add(new TextBlock
        {
            Text = "Bind any key or mouse button to immediately halt all running macros, reset Snap Tap, and force-release stuck Alt/Ctrl/Shift/Win modifiers anywhere in Windows.",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 14, 0)
        });
        Grid.SetColumn(leftStack, 0);
        grid.Children.Add(leftStack);

        var rightStack = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };

        // The readout, the bind button and the card itself are passed to the recording and
        // clearing methods below, so those methods receive this card's live controls.
        var keyReadout = new TextBlock
        {
            Text = isAssigned ? $"[{appSettings.PanicKey}]" : "[Disabled]",
            FontSize = 12.5,
            FontWeight = FontWeights.Bold,
            Foreground = isAssigned ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        rightStack.Children.Add(keyReadout);

        var bindBtn = new Button
        {
            Content = isAssigned ? "Change Key" : "🎯 Set Panic Key",
            Background = (Brush)FindResource("AccentBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Padding = new Thickness(14, 7, 14, 7),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Recording starts synchronously from the click; any waiting for a key happens inside
        // StartPanicKeyRecording.
        bindBtn.Click += (_, _) => StartPanicKeyRecording(keyReadout, bindBtn, card);
        rightStack.Children.Add(bindBtn);

        var disableBtn = new Button
        {
            Content = "Disable",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(12, 7, 12, 7),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The async lambda awaits the clear, so exceptions from it surface through this async void
        // handler.
        disableBtn.Click += async (_, _) => await ClearPanicKeyAsync(keyReadout, bindBtn, card);
        rightStack.Children.Add(disableBtn);

        var unstickBtn = new Button
        {
            Content = "🛠️ Unstick Keys",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 7, 12, 7),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // First the keyboard service force-releases the modifiers, then the Snap Tap state is
        // reset. The success notification is shown whenever both calls return without throwing.
        unstickBtn.Click += (_, _) =>
        {
            planet_tweaks.Services.KeyboardManagerService.Instance.ForceReleaseAllModifiers();
            FastInputService.ResetSnapTapState();
            ShowNotification("🛠️ Unstuck all modifier & movement keys!", true);
        };
        rightStack.Children.Add(unstickBtn);

        Grid.SetColumn(rightStack, 1);
        grid.Children.Add(rightStack);

        card.Child = grid;
        return card;
    }

    /// <summary>
    /// Each step is guarded by a null or flag check, so calling this with no tester running, or
    /// twice in a row, does nothing. The timer is stopped and the key handler removed before the
    /// active flag is cleared.
    /// </summary>
    private void CleanupAntiGhostingTester()
    {
        if (_antiGhostingScanTimer != null)
        {
            _antiGhostingScanTimer.Stop();
            // Nulling the field marks the timer as gone, so a later call skips this block.
            _antiGhostingScanTimer = null;
        }
        if (_antiGhostingKeyHandler != null)
        {
            // Removing the handler works only with the same delegate instance that was subscribed,
            // which is why it is kept in a field.
            FastInputService.KeyInputEvent -= _antiGhostingKeyHandler;
            _antiGhostingKeyHandler = null;
        }
        if (FastInputService.IsAntiGhostingTestActive)
        {
            FastInputService.IsAntiGhostingTestActive = false;
            // The macro service's hook-state method is called only when the flag actually goes
            // from true to false, so an idle cleanup does not touch the hook.
            MacroExecutionService.Instance.EnsureHookStatePublic();
        }
    }


    /// <summary>
    /// The steps run in order: cleanup, navigation, setting the sub-tab, then rendering. The
    /// sub-tab id is assigned after the navigation await and just before the render, so the render
    /// reads the requested id.
    /// </summary>
    public async Task OpenRandomSubTabAsync(string subTabId)
    {
        CleanupAntiGhostingTester();
        // The category string, including its emoji, is passed exactly as written to the navigation
        // method.
        await NavigateToCategoryAsync("🎲 Random");
        _activeRandomSubTab = subTabId;
        await RenderRandomHubAndSubTabsAsync();
    }
}
