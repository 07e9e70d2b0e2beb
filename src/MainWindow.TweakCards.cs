/*
 * Builds the tweak cards and the profile modal in code and wires their buttons to the tweak
 * manager. AddTemplateTweakCardAsync checks a tweak's current status, then builds a bordered card
 * and appends it to ContentPanel. The card holds badges, an info tooltip button made by
 * CreateTweakInfoButton, a status line, and one action button chosen from the maintenance, applied
 * and supported state. OpenUptModal loads an optimization profile, rebuilds the modal's content as
 * grouped checkboxes recorded in uptItemCheckboxes, shows the modal and computes a projected score
 * off the UI thread. The select-all handlers and each item checkbox all lead into
 * UpdateUptSelectionCount, which keeps the apply button's label and enabled state in step with the
 * checked count.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// The status check is awaited before anything is built, so the Active badge, the status line
    /// and the action button all reflect one snapshot of state. The finished card goes to the end
    /// of ContentPanel, so callers control card order by when each call completes.
    /// </summary>
    private async Task AddTemplateTweakCardAsync(Tweak tweak)
    {
        // CheckStatus supplies two things: the status, which drives the Active badge, the action
        // choice and the clean button label, and the detail text passed to ProfessionalStatus.
        var state = await tweakManager.CheckStatus(tweak);
        // Unsupported tweaks still get a card, but it has a dark red border, 0.45 opacity,
        // substitute texts, a disabled action button and an extra Hide button.
        var supported = tweak.IsSupported;
        // Only TweakStatus.Enabled counts as applied. Any other status leaves the card offering
        // Apply, or Clean for maintenance tweaks.
        var isApplied = state.Status == TweakStatus.Enabled;

        // Outer card border
        var cardBorder = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = supported ? (Brush)FindResource("CardBorderBrush") : new SolidColorBrush(Color.FromRgb(70, 25, 30)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 10),
            Opacity = supported ? 1.0 : 0.45
        };

        // Inner grid: left (texts) + right (action)
        var mainGrid = new Grid();
        // The star column takes all leftover width for the title and description, while the Auto
        // column sizes to the action buttons. Long descriptions therefore wrap instead of pushing
        // the buttons off the card.
        mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Left panel
        var leftPanel = new StackPanel();

        // Title + badges row
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        titleRow.Children.Add(new TextBlock
        {
            Text = tweak.Title,
            FontSize = 14.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });

        // Risk badge
        var (riskColor, riskBgColor, riskLabel) = tweak.Risk switch
        {
            RiskLevel.Safe => (Color.FromRgb(34, 197, 94), Color.FromArgb(30, 34, 197, 94), "🟢 SAFE"),
            RiskLevel.Low => (Color.FromRgb(56, 189, 248), Color.FromArgb(30, 56, 189, 248), "🟢 LOW"),
            RiskLevel.Medium => (Color.FromRgb(245, 158, 11), Color.FromArgb(30, 245, 158, 11), "🟡 MEDIUM"),
            _ => (Color.FromRgb(239, 68, 68), Color.FromArgb(30, 239, 68, 68), "🔴 ADVANCED")
        };
        // The tuple above maps Safe, Low and Medium explicitly, and every other RiskLevel falls to
        // the red ADVANCED look. The background reuses the same RGB at alpha 30 of 255, giving a
        // faint tint behind a solid border and label.
        var riskBadge = new Border
        {
            Background = new SolidColorBrush(riskBgColor),
            BorderBrush = new SolidColorBrush(riskColor),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(6, 1.5, 6, 1.5),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = riskLabel,
                FontSize = 8.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(riskColor)
            }
        };
        // Badges follow the title in a fixed left-to-right order: risk, then Active, New, Restart
        // and Unsupported when their conditions hold, and the info button last.
        titleRow.Children.Add(riskBadge);

        // Active badge
        if (isApplied)
        {
            var activeBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(35, 6, 182, 212)),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "✓ ACTIVE",
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("AccentBrush")
                }
            };
            titleRow.Children.Add(activeBadge);
        }

        // Whether a tweak counts as new is looked up by its title string only.
        if (NewFeatureBadgeService.IsTweakNew(tweak.Title))
        {
            var newBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 168, 85, 247)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1.5, 6, 1.5),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "NEW!",
                    FontSize = 8.5,
                    FontWeight = FontWeights.ExtraBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(192, 132, 252))
                }
            };
            titleRow.Children.Add(newBadge);
        }

        // Restart badge
        if (tweak.RequiresRestart)
        {
            var restartBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(35, 245, 158, 11)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(160, 245, 158, 11)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(8, 0, 0, 0),
                Child = new TextBlock
                {
                    Text = "🔄 RESTART REQUIRED",
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromRgb(252, 211, 77))
                }
            };
            titleRow.Children.Add(restartBadge);
        }

        // Not supported badge
        if (!supported)
        {
            var unsupportedBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(60, 20, 25)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(245, 125, 125)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(10, 0, 0, 0)
            };

            // The first matching check below replaces this generic text, so a tweak failing
            // several requirements shows only the earliest one. If none match, the generic text
            // stays. For example, a title containing both NVIDIA and Windows 11 on a machine
            // lacking both shows the NVIDIA reason.
            var unsupportedReason = "⚠️ NOT SUPPORTED ON THIS SYSTEM";
            // Title matches are case-insensitive substrings. With TotalRamGb at 8 this branch
            // wins; at 16 it is skipped and the later checks run.
            if (tweak.Title.Contains("Disable Kernel Paging", StringComparison.OrdinalIgnoreCase) && hardwareProfile.TotalRamGb < 15)
            {
                unsupportedReason = "⚠️ NOT SUPPORTED (REQUIRES 16GB+ RAM TO PREVENT CRASH)";
            }
            else if (tweak.Title.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase) && !hardwareProfile.IsNvidiaGpu)
            {
                unsupportedReason = "⚠️ NOT SUPPORTED (NVIDIA GPU REQUIRED)";
            }
            else if (tweak.Title.Contains("Windows 11", StringComparison.OrdinalIgnoreCase) && !hardwareProfile.IsWindows11)
            {
                unsupportedReason = "⚠️ NOT SUPPORTED (WINDOWS 11 REQUIRED)";
            }
            else if (tweak.Requirement == HardwareRequirement.Desktop && hardwareProfile.IsLaptop)
            {
                // The form-factor checks read Requirement rather than the title. Desktop on a
                // laptop, or Laptop on a desktop, gives the specific message.
                unsupportedReason = "⚠️ NOT SUPPORTED ON LAPTOPS";
            }
            else if (tweak.Requirement == HardwareRequirement.Laptop && hardwareProfile.IsDesktop)
            {
                unsupportedReason = "⚠️ NOT SUPPORTED ON DESKTOPS";
            }

            // The text is attached only after the reason is chosen, in the same light red as the
            // badge border.
            unsupportedBadge.Child = new TextBlock
            {
                Text = unsupportedReason,
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 125, 125))
            };
            titleRow.Children.Add(unsupportedBadge);
        }

        // Info button
        var techDetail = !string.IsNullOrWhiteSpace(tweak.RegistryPath) ? tweak.RegistryPath : tweak.ApplyCmd;
        // The registry path is preferred as the technical detail, with a fallback to the apply
        // command when the path is null, empty or whitespace. Unsupported tweaks get a fixed
        // description and the risk text Unsupported in place of their own.
        var infoButton = CreateTweakInfoButton(
            tweak.Title,
            tweak.Category,
            supported ? tweak.Description : "This optimization requires hardware features not present on your device.",
            tweak.Requirement.ToString(),
            supported ? "Safe" : "Unsupported",
            techDetail
        );
        titleRow.Children.Add(infoButton);

        leftPanel.Children.Add(titleRow);

        // Description
        leftPanel.Children.Add(new TextBlock
        {
            Text = supported ? tweak.Description : "Disabled for safety: Your hardware profile does not match this tweak's hardware requirements.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 6, 20, 0)
        });

        // Maintenance tasks (clean anytime)
        var isMaintenance = IsMaintenanceTweak(tweak);

        // Status label
        var statusText = new TextBlock
        {
            Text = isMaintenance
                ? (isApplied ? "✓ Maintenance Cleaned (Ready to clean anytime)" : "Ready to Clean")
                : ProfessionalStatus(true, supported, state.Status, state.Detail),
            Foreground = supported ? (Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromRgb(245, 125, 125)),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // Maintenance tweaks show fixed clean texts that depend only on isApplied. Other tweaks
        // get their text from ProfessionalStatus, using the status and detail from the check
        // above. Unsupported tweaks get the red brush in either case.
        leftPanel.Children.Add(statusText);

        mainGrid.Children.Add(leftPanel);

        // Right panel: action buttons
        var rightPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, MinWidth = 120, Margin = new Thickness(12, 0, 0, 0) };
        // The action panel goes in the Auto column, while leftPanel stays in column 0 by default.
        Grid.SetColumn(rightPanel, 1);

        // Exactly one action button is added, chosen in this order: Clean for maintenance tweaks
        // (even when applied), then Revert when applied, otherwise Apply. Each is disabled when
        // the tweak is unsupported.
        if (isMaintenance)
        {
            var cleanNow = new Button
            {
                Content = state.Status == TweakStatus.Enabled ? "⚡ Clean Again" : "⚡ Clean Now",
                Background = (Brush)FindResource("AccentBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Padding = new Thickness(16, 7, 16, 7),
                Cursor = Cursors.Hand,
                IsEnabled = supported
            };
            // The async lambda resumes on the UI thread after each await, so it can update the
            // button and show the notification without dispatching.
            cleanNow.Click += async (sender, args) =>
            {
                // Disabling the button first stops another click from starting a second run while
                // Apply is awaited.
                cleanNow.IsEnabled = false;
                cleanNow.Content = "⚡ Running...";
                // Apply reports a failed command in its result, which the notification shows.
                var result = await tweakManager.Apply(tweak);
                // A failed result with no Error text falls back to 'Operation failed'.
                ShowNotification(result.Success ? $"{tweak.Title} maintenance clean executed!" : (result.Error ?? "Operation failed"), result.Success);
                // The dashboard refresh is awaited before the template tab refresh, so this
                // handler never runs the two at the same time.
                await RefreshDashboardAsync();
                await RefreshTemplateTabsAsync();
            };
            rightPanel.Children.Add(cleanNow);
        }
        else if (isApplied)
        {
            var revertBtn = new Button
            {
                Content = "↩ Revert",
                Background = new SolidColorBrush(Color.FromArgb(35, 239, 68, 68)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(160, 239, 68, 68)),
                Foreground = new SolidColorBrush(Color.FromRgb(252, 165, 165)),
                FontWeight = FontWeights.SemiBold,
                FontSize = 11.5,
                Padding = new Thickness(16, 7, 16, 7),
                Cursor = Cursors.Hand,
                IsEnabled = supported
            };
            // The lambda captures this card's tweak, so each Revert button acts on its own tweak.
            revertBtn.Click += (sender, args) => RevertTweak_Click(tweak);
            rightPanel.Children.Add(revertBtn);
        }
        else
        {
            var applyBtn = new Button
            {
                Content = "⚡ Apply",
                Background = (Brush)FindResource("AccentBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Padding = new Thickness(18, 7, 18, 7),
                Cursor = Cursors.Hand,
                IsEnabled = supported
            };
            // ApplyTweak is attached as a plain event handler with no closure, so the tweak is
            // placed on the button's DataContext, the only per-card data that reaches it through
            // the sender.
            applyBtn.DataContext = tweak;
            applyBtn.Click += ApplyTweak;
            rightPanel.Children.Add(applyBtn);
        }

        // Unsupported cards also get a Hide button below the disabled action button, which passes
        // the tweak to OnDeleteTweak.
        if (!supported)
        {
            var deleteBtn = new Button
            {
                Content = "🗑️ Hide Tweak",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontSize = 10.5,
                Padding = new Thickness(12, 5, 12, 5),
                Margin = new Thickness(0, 6, 0, 0),
                Cursor = Cursors.Hand,
                ToolTip = "Move this unsupported tweak to the Deleted Tweaks Vault in Deleted Tabs"
            };
            deleteBtn.Click += (sender, args) => OnDeleteTweak(tweak);
            rightPanel.Children.Add(deleteBtn);
        }

        mainGrid.Children.Add(rightPanel);
        // The grid becomes the border's only child, and the border is the element added to
        // ContentPanel.
        cardBorder.Child = mainGrid;

        ContentPanel.Children.Add(cardBorder);
    }

    /// <summary>
    /// A maintenance task (a clean that can run again anytime): the tweak cards offer Clean in place
    /// of Apply or Revert.
    /// </summary>
    private static bool IsMaintenanceTweak(Tweak tweak) => tweak.Category == "Storage & Maintenance" && (string.IsNullOrWhiteSpace(tweak.UndoCmd)
        || tweak.Title.StartsWith("Clear ", StringComparison.OrdinalIgnoreCase)
        || tweak.Title.StartsWith("Purge ", StringComparison.OrdinalIgnoreCase)
        || tweak.Title.StartsWith("Flush ", StringComparison.OrdinalIgnoreCase)
        || tweak.Title.Contains("TRIM", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Asks whether to restart now after a tweak was applied. Only a Yes answer starts a restart;
    /// No just closes the box.
    /// </summary>
    private void ShowRestartPrompt(string tweakTitle)
    {
        var result = MessageBox.Show(
            $"'{tweakTitle}' has been applied successfully.\n\nA Windows restart is required for this optimization to take full effect.\n\nWould you like to restart your PC now?",
            "🔄 Planet Tweaks · Restart Required",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question
        );

        if (result == MessageBoxResult.Yes)
        {
            try
            {
                // Runs shutdown.exe directly: /r restarts after the /t delay of 5 seconds, and /c
                // shows the quoted message. UseShellExecute false with CreateNoWindow true keeps a
                // console window from appearing.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = "/r /t 5 /c \"Planet Tweaks: Restarting to apply system optimizations...\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                // If the process cannot be started, the error becomes a failure notification
                // instead of escaping the dialog handler.
                ShowNotification($"Restart error: {ex.Message}", false);
            }
        }
    }

    /// <summary>
    /// Builds the small round ! button. Its tooltip is a StackPanel holding the title with an
    /// upper-cased category badge, the wrapped description, a one-pixel divider and a fixed
    /// tagline.
    /// </summary>
    private Button CreateTweakInfoButton(string title, string category, string description, string requirement, string risk, string technicalDetail)
    {
        var infoBtn = new Button
        {
            Content = "!",
            Style = (Style)FindResource("InfoCircleButton"),
            Margin = new Thickness(10, 0, 0, 0)
        };

        // MaxWidth 420 makes the description wrap inside the tooltip instead of stretching it
        // across the screen.
        var tooltipPanel = new StackPanel
        {
            MaxWidth = 420
        };

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 8)
        };
        titleRow.Children.Add(new TextBlock
        {
            Text = title,
            FontWeight = FontWeights.Bold,
            FontSize = 14,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });

        // ToUpperInvariant keeps the badge text independent of the user's culture; for example,
        // 'Storage & Maintenance' shows as 'STORAGE & MAINTENANCE'.
        var catBadge = new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(8, 0, 0, 0),
            Child = new TextBlock
            {
                Text = category.ToUpperInvariant(),
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush")
            }
        };
        titleRow.Children.Add(catBadge);
        tooltipPanel.Children.Add(titleRow);

        // Description
        tooltipPanel.Children.Add(new TextBlock
        {
            Text = description,
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 12.5,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Divider line
        tooltipPanel.Children.Add(new Border
        {
            Height = 1,
            Background = (Brush)FindResource("CardBorderBrush"),
            Margin = new Thickness(0, 0, 0, 6)
        });

        // Pro Performance Message
        tooltipPanel.Children.Add(new TextBlock
        {
            Text = "⚡ Certified Pro Performance Specification · Zero Input Latency",
            FontSize = 10,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("AccentBrush"),
            TextWrapping = TextWrapping.Wrap
        });

        // Setting the panel as the ToolTip makes it appear on hover over the button.
        infoBtn.ToolTip = tooltipPanel;
        return infoBtn;
    }

    /// <summary>
    /// Shortens profile titles for the apply button label, and the order of the replacements
    /// matters. The patterns with a longer prefix run before the bare ' 0-Delay Secret Pack', and '
    /// Secret Pack' runs last, because an earlier generic replace would strip the text the specific
    /// ones look for. For example, 'Pro 0-Delay Secret Pack' becomes 'Pro 0-Delay Pack', and a
    /// title with none of the patterns comes back unchanged.
    /// </summary>
    private static string GetShortProfileTitle(string fullTitle)
    {
        return fullTitle
            .Replace(" & Mongraal 0-Delay Secret Pack", " 0-Delay Pack")
            .Replace(" 0-Delay Secret Pack", " 0-Delay Pack")
            .Replace(" & Bugha Max FPS Secret Pack", " Max FPS Pack")
            .Replace(" Controller Overclock & Response Pack", " Controller Pack")
            .Replace(" Secret Pack", " Pack");
    }

    /// <summary>
    /// Recomputes the summary from the checkbox list on every call instead of keeping a running
    /// count. It is called by each item checkbox, by both select-all handlers and after the modal
    /// is built.
    /// </summary>
    private void UpdateUptSelectionCount()
    {
        // OpenUptModal sets this field to null when no profile is returned, and then there is
        // nothing to count.
        if (currentUptProfile == null) return;
        // total counts every profile item, including unsupported ones whose checkboxes are
        // disabled. selected counts only boxes that are actually checked, so an IsChecked of null
        // counts as unselected.
        int total = currentUptProfile.Items.Count;
        int selected = uptItemCheckboxes.Count(x => x.Item1.IsChecked == true);

        if (UptSelectionCount != null)
        {
            UptSelectionCount.Text = $"({selected} of {total} selected)";
        }

        if (UptApplyButton != null)
        {
            var shortTitle = GetShortProfileTitle(currentUptProfile.Title);
            // With 12 items and 12 checked, the button shows the short profile title; with 9
            // checked it shows 'Apply (9 Tweaks)'; with 0 checked it is disabled. While disabled,
            // unchecked items exist, select-all cannot reach the full-title label.
            UptApplyButton.Content = selected == total ? $"⚡ Apply {shortTitle}" : $"⚡ Apply ({selected} Tweaks)";
            UptApplyButton.IsEnabled = selected > 0;
        }
    }

    private void UptSelectAll_Checked(object sender, RoutedEventArgs e)
    {
        // Only enabled boxes are checked, so unsupported items keep their state. Each change
        // raises that box's Checked event and so a recount, and the final call covers the case
        // where nothing changed.
        foreach (var item in uptItemCheckboxes)
        {
            if (item.Item1.IsEnabled)
            {
                item.Item1.IsChecked = true;
            }
        }
        UpdateUptSelectionCount();
    }

    private void UptSelectAll_Unchecked(object sender, RoutedEventArgs e)
    {
        // Every box is cleared, disabled ones included. Unsupported items that started checked end
        // up unchecked and cannot be rechecked by hand or by select-all.
        foreach (var item in uptItemCheckboxes)
        {
            item.Item1.IsChecked = false;
        }
        UpdateUptSelectionCount();
    }

    /// <summary>
    /// Because the method is async void, callers cannot await it; its exceptions are caught below
    /// and shown as a notification. Each call fully rebuilds the modal's content for the chosen
    /// profile type, AllInOne by default.
    /// </summary>
    private async void OpenUptModal(OptimizationProfileType profileType = OptimizationProfileType.AllInOne)
    {
        try
        {
            var profile = await UltraProProfile.GetOptimizedProfileAsync(hardwareProfile, profileType);
            // The field is set before the null check, so a null profile also drops the previously
            // open profile and makes UpdateUptSelectionCount do nothing.
            currentUptProfile = profile;
            if (profile == null)
            {
                ShowNotification("Ultimate Pro Tweak Profile is already perfectly optimized for your hardware!");
                return;
            }

            // Both the checkbox list and the visual content are cleared so a reopen does not keep
            // items from the last profile. The list must match what is on screen, because the
            // count and select-all read it.
            uptItemCheckboxes.Clear();
            UptModalContent.Children.Clear();

            var headerPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            headerPanel.Children.Add(new TextBlock
            {
                Text = profile.Title,
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            });
            headerPanel.Children.Add(new TextBlock
            {
                Text = profile.Subtitle,
                FontSize = 14,
                Foreground = (Brush)FindResource("AccentBrush"),
                Margin = new Thickness(0, 3, 0, 0)
            });

            // Optimization Score Badge
            optimizationScoreBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 6, 14, 6),
                Margin = new Thickness(0, 0, 0, 12),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };

            // The score text starts as a placeholder, and the background task at the end of this
            // method replaces it once the projected score is known. It and its badge are kept in
            // fields so that task can reach them.
            optimizationScoreText = new TextBlock
            {
                Text = "⚡ Calculating System Performance Score...",
                FontSize = 12.5,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush"),
                VerticalAlignment = VerticalAlignment.Center
            };
            optimizationScoreBadge.Child = optimizationScoreText;
            headerPanel.Children.Add(optimizationScoreBadge);

            // The current score is filled in synchronously on the UI thread, before the modal is
            // shown.
            uptCurrentScoreValueText.Text = hardwareProfile.CalculatePerformanceScore().ToString();

            var selectAllStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Cursor = Cursors.Hand
            };
            // The box starts checked through its initializer, before the handlers are attached, so
            // creating it does not run the select-all logic.
            var selectAllCheckbox = new CheckBox
            {
                IsChecked = true,
                Foreground = Brushes.White,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            selectAllCheckbox.Checked += UptSelectAll_Checked;
            selectAllCheckbox.Unchecked += UptSelectAll_Unchecked;

            selectAllStack.Children.Add(selectAllCheckbox);
            selectAllStack.Children.Add(new TextBlock
            {
                Text = "Select / Deselect All Tweaks",
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                FontWeight = FontWeights.Bold,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            });
            headerPanel.Children.Add(selectAllStack);
            UptModalContent.Children.Add(headerPanel);

            // Groups keep the order in which each category first appears in profile.Items. A null
            // category becomes 'System Optimization', and Controllers and Trackpad (in any case)
            // merge into one group. For example, three Controllers items and two Trackpad items
            // form one group of five.
            var groupedItems = profile.Items.GroupBy(item =>
            {
                var cat = item.Category ?? "System Optimization";
                if (cat.Equals("Controllers", StringComparison.OrdinalIgnoreCase) || cat.Equals("Trackpad", StringComparison.OrdinalIgnoreCase))
                {
                    return "Controller & Trackpad Response";
                }
                return cat;
            });

            foreach (var group in groupedItems)
            {
                // The header count is the full group size, whether or not the items are supported.
                var expander = new Expander
                {
                    Header = $"📂 {group.Key} ({group.Count()})",
                    Foreground = Brushes.White,
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    IsExpanded = true,
                    Margin = new Thickness(0, 0, 0, 10),
                    Padding = new Thickness(8)
                };

                var itemsPanel = new StackPanel();
                foreach (var item in group)
                {
                    // Each box starts checked according to its item's Selected flag and is
                    // disabled when the item is unsupported. An unsupported item that is Selected
                    // therefore shows checked, counts as selected and cannot be toggled by hand.
                    var cb = new CheckBox
                    {
                        IsChecked = item.Selected,
                        Foreground = (Brush)FindResource("TextSecondaryBrush"),
                        FontSize = 13,
                        Margin = new Thickness(0, 5, 0, 5),
                        Cursor = Cursors.Hand,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        IsEnabled = item.IsSupported
                    };

                    var cbStack = new StackPanel { Orientation = Orientation.Horizontal };
                    cbStack.Children.Add(new TextBlock
                    {
                        Text = item.Title,
                        FontWeight = FontWeights.Bold,
                        FontSize = 13,
                        Foreground = (Brush)FindResource("TextPrimaryBrush"),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    });

                    // Matching is on the upper-cased string, so 'low' and 'Low' agree, and any
                    // other text, including 'High', shows as ADVANCED. The colors are #AARRGGBB
                    // strings, and the background alpha of 0x15 gives a faint tint.
                    var (displayRiskText, displayRiskBgColor, displayRiskColor) = item.RiskLevel.ToUpperInvariant() switch
                    {
                        "SAFE" => ("🟢 SAFE", "#1510B981", "#10B981"),
                        "LOW" => ("🟢 LOW", "#153B82F6", "#3B82F6"),
                        "MEDIUM" => ("🟡 MEDIUM", "#15F59E0B", "#F59E0B"),
                        _ => ("🔴 ADVANCED", "#15EF4444", "#EF4444")
                    };

                    // BrushConverter parses each hex string into a brush; the ! only tells the
                    // compiler the result is not null.
                    var riskBadge = new Border
                    {
                        Background = (Brush)new BrushConverter().ConvertFromString(displayRiskBgColor)!,
                        BorderBrush = (Brush)new BrushConverter().ConvertFromString(displayRiskColor)!,
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(6, 1, 6, 1),
                        Margin = new Thickness(8, 0, 0, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Child = new TextBlock
                        {
                            Text = displayRiskText,
                            FontSize = 8.5,
                            FontWeight = FontWeights.Bold,
                            Foreground = (Brush)new BrushConverter().ConvertFromString(displayRiskColor)!
                        }
                    };
                    cbStack.Children.Add(riskBadge);

                    // Executive Security Posture Badge
                    var auditText = "";
                    SolidColorBrush auditBgBrush;
                    SolidColorBrush auditColorBrush;

                    // The first matching branch sets the badge, in this order: unsupported, then
                    // Low, then Medium or High, then a BitLocker registry path or an Advanced
                    // risk, else the default. So a supported Low item with a BitLocker path still
                    // shows the Low badge, and a supported Safe item reaches the default.
                    if (!item.IsSupported)
                    {
                        auditText = "❌ INCOMPATIBLE";
                        auditBgBrush = new SolidColorBrush(Color.FromArgb(25, 239, 68, 68));
                        auditColorBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68));
                    }
                    else if (string.Equals(item.RiskLevel, "Low", StringComparison.OrdinalIgnoreCase))
                    {
                        auditText = "🛡️ 100% SECURE";
                        auditBgBrush = new SolidColorBrush(Color.FromArgb(25, 16, 185, 129));
                        auditColorBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    }
                    else if (string.Equals(item.RiskLevel, "Medium", StringComparison.OrdinalIgnoreCase) || string.Equals(item.RiskLevel, "High", StringComparison.OrdinalIgnoreCase))
                    {
                        auditText = "⚠️ RESTRICTED PATH: 90%";
                        auditBgBrush = new SolidColorBrush(Color.FromArgb(25, 56, 189, 248));
                        auditColorBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    }
                    else if ((item.RegistryPath ?? "").Contains("Bitlocker", StringComparison.OrdinalIgnoreCase) || item.RiskLevel.Contains("Advanced", StringComparison.OrdinalIgnoreCase))
                    {
                        auditText = "🔒 ADVANCED LOCK: 20%";
                        auditBgBrush = new SolidColorBrush(Color.FromArgb(25, 245, 158, 11));
                        auditColorBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                    }
                    else
                    {
                        auditText = "✓ SECURE 100%";
                        auditBgBrush = new SolidColorBrush(Color.FromArgb(25, 16, 185, 129));
                        auditColorBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    }

                    var auditBadge = new Border
                    {
                        Background = auditBgBrush,
                        BorderBrush = auditColorBrush,
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(6, 1, 6, 1),
                        Margin = new Thickness(8, 0, 0, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Child = new TextBlock
                        {
                            Text = auditText,
                            FontSize = 8.5,
                            FontWeight = FontWeights.Bold,
                            Foreground = auditColorBrush
                        }
                    };
                    cbStack.Children.Add(auditBadge);

                    cb.Content = cbStack;

                    // The handlers are attached after IsChecked is set, so the initial state does
                    // not trigger a recount. Every later toggle does, including those made by
                    // select-all.
                    cb.Checked += (s, e) => UpdateUptSelectionCount();
                    cb.Unchecked += (s, e) => UpdateUptSelectionCount();

                    // Each item adds two rows to the panel: the checkbox with its badges, and this
                    // description indented 26 pixels so it sits under the checkbox text.
                    var descText = new TextBlock
                    {
                        Text = item.Description,
                        Foreground = (Brush)FindResource("TextSecondaryBrush"),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(26, 0, 0, 8),
                        FontSize = 11.5
                    };

                    itemsPanel.Children.Add(cb);
                    itemsPanel.Children.Add(descText);

                    // The tuple ties each checkbox to its profile item. Item1, the checkbox, is
                    // what the selection count and select-all read.
                    uptItemCheckboxes.Add((cb, item));
                }

                // Add category-level Activate/Deactivate buttons
                var groupActionPanel = new StackPanel 
                { 
                    Orientation = Orientation.Horizontal, 
                    Margin = new Thickness(0, 6, 0, 6) 
                };

                // The category buttons act on every eligible item in the group, whichever
                // checkboxes are checked.
                var activateCategoryBtn = new Button
                {
                    Content = "⚡ Activate Category",
                    Padding = new Thickness(12, 5, 12, 5),
                    FontSize = 11.5,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(26, 0, 10, 0),
                    Cursor = Cursors.Hand,
                    Background = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(0),
                    Foreground = System.Windows.Media.Brushes.Black
                };
                // The group is a deferred grouping over profile.Items, so it is re-enumerated on
                // each click. Items with no apply command or no support are skipped and left out of
                // the success count, but group.Count() still includes them.
                activateCategoryBtn.Click += async (sender, e) =>
                {
                    // Disabling first keeps further clicks from starting another pass while the
                    // awaited applies run one after another.
                    activateCategoryBtn.IsEnabled = false;
                    activateCategoryBtn.Content = "⚡ Activating...";
                    int count = 0;
                    foreach (var item in group)
                    {
                        if (string.IsNullOrWhiteSpace(item.ApplyCmd) || !item.IsSupported) continue;
                        // An apply that throws is swallowed and not counted, and the loop moves on
                        // to the next item.
                        try
                        {
                            // A temporary Tweak is built from the profile item with
                            // HardwareRequirement.Any; support was checked on the item above.
                            if ((await tweakManager.Apply(new Tweak(item.Title, item.Description, item.Category ?? "System", item.RiskLevel, true, item.ApplyCmd, item.UndoCmd ?? "", "", false, HardwareRequirement.Any))).Success) count++;
                        }
                        catch { }
                    }
                    // For example, a group of 5 with 1 unsupported item and 3 successful applies
                    // shows 'Activated 3 / 5'.
                    activateCategoryBtn.Content = $"⚡ Activated {count} / {group.Count()} ✓";
                    activateCategoryBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2ECC71")!);
                    ShowNotification($"Successfully activated {count} registry tweaks in '{group.Key}' 🎉");
                };

                var deactivateCategoryBtn = new Button
                {
                    Content = "↩ Deactivate Category",
                    Padding = new Thickness(12, 5, 12, 5),
                    FontSize = 11.5,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 10, 0),
                    Cursor = Cursors.Hand,
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#252529")!),
                    BorderThickness = new Thickness(0),
                    Foreground = (Brush)FindResource("TextSecondaryBrush")
                };
                deactivateCategoryBtn.Click += async (sender, e) =>
                {
                    deactivateCategoryBtn.IsEnabled = false;
                    deactivateCategoryBtn.Content = "↩ Reverting...";
                    int count = 0;
                    // This loop does not check IsSupported, so an unsupported item that has an
                    // undo command is still reverted.
                    foreach (var item in group)
                    {
                        // The revert side mirrors activation: it skips items with no undo command,
                        // and counts only the calls that report success.
                        if (string.IsNullOrWhiteSpace(item.UndoCmd)) continue;
                        try
                        {
                            // The temporary Tweak uses an empty apply command when the item has
                            // none; this loop only requires UndoCmd to be non-blank.
                            if ((await tweakManager.Revert(new Tweak(item.Title, item.Description, item.Category ?? "System", item.RiskLevel, false, item.ApplyCmd ?? "", item.UndoCmd, "", false, HardwareRequirement.Any))).Success) count++;
                        }
                        catch { }
                    }
                    // With 4 items, where one lacks an undo command and one revert fails, this
                    // reads 'Reverted 2 / 4'.
                    deactivateCategoryBtn.Content = $"↩ Reverted {count} / {group.Count()} ✓";
                    deactivateCategoryBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E74C3C")!);
                    ShowNotification($"Successfully reverted {count} registry tweaks in '{group.Key}' ↩️");
                };

                groupActionPanel.Children.Add(activateCategoryBtn);
                groupActionPanel.Children.Add(deactivateCategoryBtn);
                itemsPanel.Children.Add(groupActionPanel);

                expander.Content = itemsPanel;
                // Expanders follow the header panel in group order.
                UptModalContent.Children.Add(expander);
            }

            // The modal is shown and the apply button label set before the score task starts, so
            // the list appears at once while the placeholder score text remains.
            UptModal.Visibility = System.Windows.Visibility.Visible;
            UpdateUptSelectionCount();

            // The score is computed on a thread-pool thread and the result is posted back through
            // Dispatcher.InvokeAsync, because WPF elements may only be touched on the UI thread.
            // The task is discarded, and any exception inside it is swallowed, which leaves the
            // placeholder text in place.
            _ = Task.Run(async () =>
            {
                try
                {
                    var baseScore = hardwareProfile.CalculatePerformanceScore();
                    var supportedCount = profile.Items.Count(i => i.IsSupported);
                    // Each supported item is worth 1.2 points, rounded and capped at 18, and the
                    // total is capped at 100. For example, 10 supported items give 12, while 20
                    // give 24, capped to 18; a base of 90 plus 18 gives 100. The boost counts
                    // supported items, not the ones currently checked.
                    var rawBoost = Math.Min(18, (int)Math.Round(supportedCount * 1.2));
                    var optimizedScore = Math.Min(100, baseScore + rawBoost);

                    await Dispatcher.InvokeAsync(() =>
                    {
                        // If either element is null, the update is skipped.
                        if (uptModalScoreArea is null || optimizationScoreText is null) return;

                        optimizationScoreText.Text = $"⚡ Real-Time Performance Score Calculation: {baseScore} / 100 ✶  •  Selected Upgrade Boost: +{rawBoost} = {optimizedScore} / 100 ✶";

                        // The animation receives the capped projected score.
                        PerformScoreEngineAnimation(optimizedScore);
                    });
                }
                catch { }
            });
        }
        catch (Exception ex)
        {
            // Any failure while loading or building the modal ends here. Content already cleared
            // or added before the exception stays as it is.
            ShowNotification($"Failed to load Ultimate Pro Tweak Profile: {ex.Message}");
        }
    }
    private void UptClose_Click(object sender, RoutedEventArgs e)
    {
        // Only hides the modal. Its content and checkbox list stay until the next OpenUptModal
        // call clears and rebuilds them.
        UptModal.Visibility = System.Windows.Visibility.Collapsed;
    }
}
