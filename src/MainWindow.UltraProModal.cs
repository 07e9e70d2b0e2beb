/*
 * Builds and shows the modal listing a generated optimization profile, one selectable card per
 * item. A cached system snapshot and freshly detected hardware are passed to uptService to
 * generate currentUptProfile, which feeds the header texts and the item cards. Each card's
 * checkbox is paired with its item in the shared uptItemCheckboxes list, and every check change
 * calls UpdateUptSelectionCount. Both lists are cleared before the cards are rebuilt, so reopening
 * the modal replaces the old content. The progress panel is hidden, the buttons are enabled and
 * the modal is made visible only after all cards exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>The main application window.</summary>
public partial class MainWindow
{

    private async void ShowUptModal(OptimizationProfileType profileType)
    {
        // The snapshot is read only when none is cached yet; later calls reuse lastSnapshot rather
        // than reading the system again.
        if (lastSnapshot == null)
        {
            lastSnapshot = await systemInformation.ReadAsync();
        }

        var hardware = HardwareProfile.Detect();
        currentUptProfile = uptService.GenerateProfile(tweakManager, lastSnapshot, hardware, profileType);
        // One restart-requiring item is enough to switch the hardware line to the restart warning.
        bool anyRequiresRestart = currentUptProfile.Items.Any(ItemRequiresRestart);

        UptEyebrow.Text = currentUptProfile.Eyebrow;
        UptTitle.Text = currentUptProfile.Title.ToUpperInvariant();
        UptHwInfo.Text = anyRequiresRestart
            ? "Target Hardware: " + currentUptProfile.HardwareSummary + "  •  🔄 PC Restart Required After Applying"
            : "Target Hardware: " + currentUptProfile.HardwareSummary + "  •  ⚡ Instant 0-Reboot Application";
        UptSummary.Text = currentUptProfile.Summary;
        UptApplyButton.Content = "⚡ Apply " + GetShortProfileTitle(currentUptProfile.Title);

        // Both collections are emptied together so that uptItemCheckboxes stays in step with the
        // cards shown in UptItemsList.
        uptItemCheckboxes.Clear();
        UptItemsList.Children.Clear();
        // Select-all is reset to checked each time the modal opens, but only if that control
        // exists.
        if (UptSelectAllCheck != null)
        {
            UptSelectAllCheck.IsChecked = true;
        }

        foreach (var item in currentUptProfile.Items)
        {
            // Items whose TweakObject is neither a Tweak nor a TweakDefinition count as supported.
            bool supported = true;
            if (item.TweakObject is Tweak tweak)
            {
                supported = tweak.IsSupported && hardware.Supports(tweak.Requirement);
            }
            else if (item.TweakObject is TweakDefinition definition)
            {
                supported = definition.IsSupported && hardware.Supports(definition.Requirement);
            }

            // Unsupported cards get a dark red border and 0.45 opacity instead of the normal card
            // border.
            var card = new Border
            {
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = supported ? (Brush)FindResource("CardBorderBrush") : new SolidColorBrush(Color.FromRgb(70, 25, 30)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 6),
                Opacity = supported ? 1.0 : 0.45
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Unsupported items start unchecked and disabled, so they cannot be selected at all.
            var checkBox = new CheckBox
            {
                IsChecked = supported,
                IsEnabled = supported,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                Cursor = supported ? Cursors.Hand : Cursors.No
            };
            // Handlers are attached after IsChecked is set in the initializer, so building cards
            // fires no count updates; the count is refreshed once after the loop.
            checkBox.Checked += (_, _) => UpdateUptSelectionCount();
            checkBox.Unchecked += (_, _) => UpdateUptSelectionCount();
            uptItemCheckboxes.Add((checkBox, item));
            grid.Children.Add(checkBox);

            var content = new StackPanel();
            Grid.SetColumn(content, 1);

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock
            {
                Text = item.Name,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                FontSize = 13
            });

            var categoryBadge = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(8, 0, 0, 0),
                Child = new TextBlock
                {
                    Text = item.Category,
                    FontSize = 9,
                    Foreground = (Brush)FindResource("AccentBrush"),
                    FontWeight = FontWeights.SemiBold
                }
            };
            header.Children.Add(categoryBadge);

            // An unsupported item shows only this badge; the risk, restart and recommendation
            // badges are skipped.
            if (!supported)
            {
                header.Children.Add(CreateUptBadge("🚫 NOT SUPPORTED ON THIS SYSTEM", Color.FromRgb(239, 68, 68), 40, Color.FromRgb(248, 113, 113)));
            }
            else
            {
                // Any risk value other than Safe, Low or Medium falls through to the aggressive
                // label and red colour.
                var (riskText, riskColor) = item.Risk switch
                {
                    RiskLevel.Safe => ("🛡\uFE0F 100% SAFE", Color.FromRgb(46, 204, 113)),
                    RiskLevel.Low => ("⚡ LOW RISK", Color.FromRgb(52, 211, 153)),
                    RiskLevel.Medium => ("⚠\uFE0F ADVANCED (MEDIUM)", Color.FromRgb(245, 158, 11)),
                    _ => ("🔥 AGGRESSIVE (HIGH)", Color.FromRgb(239, 68, 68))
                };
                header.Children.Add(CreateUptBadge(riskText, riskColor, 35, riskColor));

                if (ItemRequiresRestart(item))
                {
                    header.Children.Add(CreateUptBadge("🔄 RESTART REQUIRED", Color.FromRgb(239, 68, 68), 35, Color.FromRgb(248, 113, 113)));
                }

                var type = currentUptProfile.ProfileType;
                // AllInOne is in both this set and the latency set, so its items can qualify as
                // either FPS or zero-delay recommendations.
                bool isFpsProfile = type is OptimizationProfileType.AllInOne
                    or OptimizationProfileType.MaxFps
                    or OptimizationProfileType.ClixMaxFps
                    or OptimizationProfileType.PotatoMaxFps;
                // Matching is by case-insensitive substring, so an item named "Disable Power
                // Throttling" matches the "Power Throttling" fragment.
                bool recommendedForFps = isFpsProfile && NameMatches(item.Name,
                    "DirectX Flip", "GPU Task Priority", "Game Thread Priority", "Power Throttling",
                    "Game DVR Full System", "Win32 Priority Separation", "Unpark All CPU Cores",
                    "CPU Core Parking", "MMCSS Clock Rate", "Windows Game Mode");

                bool isLatencyProfile = type is OptimizationProfileType.AllInOne
                    or OptimizationProfileType.LowLatencyInput
                    or OptimizationProfileType.PeterbotZeroDelay;
                bool recommendedForZeroDelay = isLatencyProfile && NameMatches(item.Name,
                    "Pointer Precision", "Keyboard Repeat Delay", "Disable DWM Flush Latency",
                    "Flatten Smooth Mouse Curves", "System Responsiveness");

                bool recommendedForController = type == OptimizationProfileType.MeroControllerResponse && NameMatches(item.Name,
                    "USB Selective Suspend", "Global Timer Resolution", "IRQ Priority", "Mouse Data Queue Size");

                // At most one recommendation badge is added, with FPS taking precedence. For
                // example, an AllInOne item named "System Responsiveness" matches no FPS fragment
                // and so gets the 0-delay badge instead.
                if (recommendedForFps)
                {
                    var amber = Color.FromRgb(245, 158, 11);
                    header.Children.Add(CreateUptBadge("🔥 RECOMMENDED FOR FPS", amber, 40, amber));
                }
                else if (recommendedForZeroDelay)
                {
                    var sky = Color.FromRgb(56, 189, 248);
                    header.Children.Add(CreateUptBadge("⚡ RECOMMENDED FOR 0-DELAY", sky, 40, sky));
                }
                else if (recommendedForController)
                {
                    var purple = Color.FromRgb(168, 85, 247);
                    header.Children.Add(CreateUptBadge("🎮 RECOMMENDED FOR CONTROLLER", purple, 40, purple));
                }
            }

            content.Children.Add(header);

            // Unsupported items show a fixed explanation in red instead of their own description.
            string description = supported
                ? item.Description
                : "Disabled for safety: This optimization requires hardware features not present on your device (e.g. Desktop PC).";
            content.Children.Add(new TextBlock
            {
                Text = description,
                Foreground = supported ? (Brush)FindResource("TextSecondaryBrush") : new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                FontSize = 11,
                Margin = new Thickness(0, 2, 0, 0)
            });

            grid.Children.Add(content);
            card.Child = grid;
            UptItemsList.Children.Add(card);
        }

        // The count is refreshed once here because the checkbox handlers did not fire while the
        // cards were being built.
        UpdateUptSelectionCount();
        UptProgressPanel.Visibility = Visibility.Collapsed;
        UptApplyButton.IsEnabled = true;
        UptRevertButton.IsEnabled = true;
        UptCancelButton.IsEnabled = true;
        UptModal.Visibility = Visibility.Visible;

        // Returns false for items whose TweakObject is neither a Tweak nor a TweakDefinition.
        static bool ItemRequiresRestart(UltraProItem it) =>
            (it.TweakObject is Tweak t && t.RequiresRestart) ||
            (it.TweakObject is TweakDefinition d && d.RequiresRestart);

        // Returns true when any fragment occurs anywhere in the name, ignoring case; with no
        // fragments it returns false.
        static bool NameMatches(string name, params string[] fragments) =>
            fragments.Any(f => name.Contains(f, StringComparison.OrdinalIgnoreCase));

        // The background reuses the accent's RGB with a low alpha, so 35 or 40 of 255 gives a
        // faint tint behind a fully opaque accent border.
        static Border CreateUptBadge(string text, Color accent, byte backgroundAlpha, Color foreground) =>
            new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(backgroundAlpha, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(accent),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(6, 0, 0, 0),
                Child = new TextBlock
                {
                    Text = text,
                    FontSize = 8.5,
                    Foreground = new SolidColorBrush(foreground),
                    FontWeight = FontWeights.Bold
                }
            };
    }

}
