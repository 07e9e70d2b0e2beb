  /*
   * Builds the window's inspector page in code. It shows a loading panel, waits for the inspector
   * service to scan for applied tweaks, then rebuilds listContainer with either a stock-default
   * message or one card per detected tweak. Each card's revert button rolls that tweak back and,
   * on success, calls the whole render again, so the cards and counters come from a fresh scan and
   * not from local edits. Two more handlers work on category pages: one adds a tweak title to the
   * settings' deleted list, and the other reverts through tweakManager. Both then redraw the
   * selected category.
   */
  using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the whole inspector list on every call, including when a card's revert
        /// succeeds. Nothing from an earlier render is kept, and all values come from the returned
        /// scan report.
        /// </summary>
        private async Task RenderTweakInspectorViewAsync()
        {
            // Clearing first means the loading panel is the only child while the scan runs, so
            // cards from the last render do not sit beside it.
            listContainer.Children.Clear();

            // Loading indicator
            var loadingBorder = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(24),
                Margin = new Thickness(0, 10, 0, 0),
                Child = new TextBlock
                {
                    Text = "⏳ Scanning Windows Registry and kernel values across all system locations...",
                    FontSize = 13,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                }
            };
            // The panel is added before the await, so the dispatcher can draw it while the scan is
            // pending. The scan report then replaces it.
            listContainer.Children.Add(loadingBorder);

            // Run asynchronous scan
            var report = await TweakInspectorService.Instance.ScanAppliedTweaksAsync(tweakManager);

            // Clear loading indicator
            listContainer.Children.Clear();

            // Update title metrics
            PageStatus.Text = $"{report.DetectedTweaks.Count} APPLIED";
            // Shows detected tweaks against every location checked. For example, 3 tweaks out of
            // 40 checked locations reads "3 / 40 MONITORED".
            PageCount.Text = $"{report.DetectedTweaks.Count} / {report.TotalCheckedLocations} MONITORED";
            SectionSummary.Text = $"Detected {report.DetectedTweaks.Count} active optimization(s) across {report.TotalCheckedLocations} verified system locations";

            // A count of zero picks the stock wording. Any positive count shows the number of
            // active tweaks.
            countBadgeText.Text = report.DetectedTweaks.Count > 0 
                ? $"⚡ {report.DetectedTweaks.Count} ACTIVE TWEAKS APPLIED" 
                : "⚡ 0 ACTIVE TWEAKS (PURE STOCK)";

            // With nothing detected, the page shows a centred message instead of cards and returns
            // early, so the card loop never runs.
            if (report.DetectedTweaks.Count == 0)
            {
                var emptyBorder = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(30),
                    Margin = new Thickness(0, 10, 0, 0)
                };

                var stack = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                stack.Children.Add(new TextBlock { Text = "✨", FontSize = 32, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) });
                stack.Children.Add(new TextBlock { Text = "Operating System is Pure Stock Factory Default", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                stack.Children.Add(new TextBlock { Text = "No active registry overrides, gaming quanta alterations, or background mouse throttles detected.", FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 4, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });

                emptyBorder.Child = stack;
                listContainer.Children.Add(emptyBorder);
                
                // Nothing can be rolled back, so the rollback-all button is disabled. It is
                // enabled again below on the next render that finds at least one tweak.
                rollbackAllBtn.IsEnabled = false;
                return;
            }

            rollbackAllBtn.IsEnabled = true;

            // One card per detected tweak, added in the order the report lists them.
            foreach (var tweak in report.DetectedTweaks)
            {
                var card = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(18),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // The star column lets the details take all width the button does not need. The
                // auto column keeps the revert button at its natural size on the right.
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Left details panel
                var detailStack = new StackPanel();
                
                // Row 1: Title + Category Badges
                var header = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
                // Header is a WrapPanel, so on a narrow window the badges drop below a long title
                // instead of being cut off.
                header.Children.Add(new TextBlock { Text = tweak.Title, FontSize = 15, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
                
                // The category is upper-cased with the invariant culture, so the badge text does
                // not change with the user's culture settings.
                var catBadge = new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = new TextBlock { Text = tweak.Category.ToUpperInvariant(), FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                };
                header.Children.Add(catBadge);

                // The source badge uses white at alpha 25 of 255, about a tenth opacity, to tint
                // the panel lightly instead of hiding it.
                var sourceBadge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255)),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1, 6, 1),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = new TextBlock { Text = tweak.ProbableSource, FontSize = 9, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextSecondaryBrush") }
                };
                header.Children.Add(sourceBadge);

                detailStack.Children.Add(header);
                // The description wraps and has a right margin of 16, leaving a gap before the
                // button column.
                detailStack.Children.Add(new TextBlock { Text = tweak.Description, FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 0, 16, 6) });
                // The registry path and value name are joined in a monospace font, so long keys
                // line up and stay easy to read.
                detailStack.Children.Add(new TextBlock { Text = $"{tweak.RegistryPath}  »  {tweak.ValueName}", FontSize = 10.5, FontFamily = new System.Windows.Media.FontFamily("Consolas"), Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 0, 0, 8) });

                var comparisonPanel = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                // The fill is the border's green at alpha 30, a faint wash behind the brighter
                // green text.
                var activeValueBadge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(30, 34, 197, 94)), // Emerald Green
                    BorderBrush = new SolidColorBrush(Color.FromRgb(34, 197, 94)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(8, 3, 8, 3),
                    Margin = new Thickness(0, 0, 8, 4),
                    Child = new TextBlock { Text = $"ACTIVE: {tweak.DisplayCurrentValue}", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(74, 222, 128)) }
                };
                // The stock badge uses the muted theme brushes, so the active value stands out as
                // the changed one.
                var stockValueBadge = new Border
                {
                    Background = (Brush)FindResource("SidebarBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(8, 3, 8, 3),
                    Margin = new Thickness(0, 0, 8, 4),
                    Child = new TextBlock { Text = $"STOCK DEFAULT: {tweak.DisplayStockValue}", FontSize = 11, Foreground = (Brush)FindResource("MutedBrush") }
                };

                comparisonPanel.Children.Add(activeValueBadge);
                comparisonPanel.Children.Add(stockValueBadge);
                detailStack.Children.Add(comparisonPanel);

                Grid.SetColumn(detailStack, 0);
                grid.Children.Add(detailStack);

                // Right action panel: Rollback button
                var revertBtn = new Button
                {
                    Content = "↩️ Revert to Stock",
                    Background = (Brush)FindResource("SidebarBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11.5,
                    Padding = new Thickness(14, 8, 14, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                
                // The handler captures this iteration's tweak and button. The button is disabled
                // and relabelled before the await, so a second click cannot start another rollback
                // while one is running.
                revertBtn.Click += async (s, ev) =>
                {
                    revertBtn.IsEnabled = false;
                    revertBtn.Content = "Restoring...";
                    // The rollback is called on the service type itself, while the scan above goes
                    // through the service's Instance.
                    bool ok = await TweakInspectorService.RollbackTweakAsync(tweak);
                    if (ok)
                    {
                        ShowNotification($"✓ '{tweak.Title}' reverted to stock Windows default.", true);
                        // On success the list is rebuilt from a new scan, which drops this card
                        // and updates all counters and the rollback-all button.
                        await RenderTweakInspectorViewAsync();
                    }
                    else
                    {
                        ShowNotification($"Failed to revert '{tweak.Title}'.", false);
                        // On failure the card stays, and the button gets its label and enabled
                        // state back so the user can retry.
                        revertBtn.IsEnabled = true;
                        revertBtn.Content = "↩️ Revert to Stock";
                    }
                };

                Grid.SetColumn(revertBtn, 1);
                grid.Children.Add(revertBtn);

                card.Child = grid;
                listContainer.Children.Add(card);
            }
        }

        /// <summary>
        /// Only titles not already in the deleted list, compared case-insensitively, are added. A
        /// repeat request does nothing and shows no notification.
        /// </summary>
        private async void DeleteTweak_Click(Tweak tweak)
        {
            if (!appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Title, StringComparison.OrdinalIgnoreCase)))
            {
                appSettings.DeletedTweaks.Add(tweak.Title);
                // Settings are saved before the navigation is rebuilt and the category redrawn, so
                // both read the updated deleted list.
                await appSettings.SaveAsync();
                // The navigation is rebuilt, which refreshes the sidebar from the updated deleted
                // list.
                BuildNavigation();
                ShowNotification($"🗑️ '{tweak.Title}' moved to Deleted Tweaks Vault.", true);
                await RenderCategoryAsync(selectedCategory);
            }
        }

        private async void RevertTweak_Click(Tweak tweak)
        {
            // The revert goes through tweakManager, not the inspector service, and its result
            // object reports either a message or an error.
            var result = await tweakManager.Revert(tweak);
            // A success shows Message. A failure shows Error, or "Operation failed" when Error is
            // null.
            ShowNotification(result.Success ? result.Message : result.Error ?? "Operation failed", result.Success);
            // The category is redrawn after both success and failure, so the page shows the
            // tweak's state after the attempt.
            await RenderCategoryAsync(selectedCategory);
        }
    }
}
