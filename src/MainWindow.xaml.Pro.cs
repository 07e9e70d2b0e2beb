/*
 * Builds the Pro Packs page and runs the apply and revert flow for a chosen optimization profile.
 * RenderProPacksAsync clears ContentPanel and fills it with one flagship card, three pro-pack
 * cards and six smaller optimizer cards. Each card's button passes an OptimizationProfileType to
 * ShowUptModal. The modal's Apply and Revert handlers then read the shared currentUptProfile and
 * uptItemCheckboxes and hand the work to uptService together with tweakManager. Progress is shown
 * per item in the modal's bar. On success the modal closes and the dashboard is rebuilt; on
 * failure the modal stays open with the error shown and its buttons usable again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Services;
using planet_tweaks.Infrastructure;

namespace planet_tweaks
{
    public partial class MainWindow : System.Windows.Window
    {
        // ==========================================================
        // ULTRA PRO TWEAKS & TOURNAMENT PROFILES ENGINE
        // ==========================================================

        private async void UptApply_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to apply until ShowUptModal has set a profile; the button can fire before
            // that, so a null profile is a silent no-op.
            if (currentUptProfile == null) return;

            // 1. Gather checked items
            var checkedItems = uptItemCheckboxes
                .Where(x => x.Cb.IsChecked == true)
                .Select(x => x.Item)
                .ToList();

            // An empty selection returns here, before any button is disabled or the progress panel
            // is shown, so the modal stays fully usable and uptService is never called.
            if (checkedItems.Count == 0)
            {
                ShowNotification("Please select at least one optimization to apply.", false);
                return;
            }

            // 2. Apply selected checks as customized profile
            var finalProfile = currentUptProfile with { Items = checkedItems };

            // 3. Setup UI
            UptApplyButton.IsEnabled = false;
            // Apply, Revert and Cancel are all disabled for the whole run so a second click cannot
            // start an overlapping apply or revert. Only the catch block turns them back on,
            // because a successful run closes the modal instead.
            UptRevertButton.IsEnabled = false;
            UptCancelButton.IsEnabled = false;
            UptProgressPanel.Visibility = Visibility.Visible;
            // The bar's range is the number of checked items, not the size of the full profile.
            // For example, with 3 of 8 items checked the bar runs from 0 to 3, and the progress
            // callback moves it by the reported index.
            UptProgressBar.Maximum = finalProfile.Items.Count;
            UptProgressBar.Value = 0;

            // Progress<T> captures the synchronization context of the thread that creates it, here
            // the UI thread, so this callback may set control properties even when reports come
            // from another thread. With idx 2, total 3 and task "X", the text reads "[2/3] X".
            var progress = new Progress<(int idx, int total, string task)>(p =>
            {
                UptProgressBar.Value = p.idx;
                UptProgressText.Text = $"[{p.idx}/{p.total}] {p.task}";
            });

            try
            {
                // The trimmed finalProfile is passed rather than currentUptProfile, so only the
                // checked items are applied. CancellationToken.None means the run cannot be
                // cancelled from this handler, which matches the disabled Cancel button.
                var result = await uptService.ApplyProfileAsync(finalProfile, tweakManager, systemRestore, progress, CancellationToken.None);

                // This branch is taken whenever RequiresRestart is set, before Success is looked
                // at, and it passes true as the notification flag.
                if (result.RequiresRestart)
                {
                    ShowNotification(result.Message, true);
                    UptProgressText.Text = "⚠️ Applied! Restart your PC for changes to take full effect.";
                    // A 2500 ms pause keeps the restart hint readable before the modal is
                    // collapsed below; the normal path waits only 1000 ms.
                    await Task.Delay(2500, CancellationToken.None);
                }
                else
                {
                    // A failed run goes to the error path below, which keeps the modal open.
                    if (!result.Success) throw new InvalidOperationException(result.Message);
                    // result.Success is true at this point, because the line above throws for any
                    // failed result.
                    ShowNotification(result.Message, result.Success);
                    UptProgressText.Text = "✓ Ultra Pro Tweaks Package applied successfully!";
                    await Task.Delay(1000, CancellationToken.None);
                }

                // The modal is hidden only after the pause. The dashboard is then re-rendered, so
                // whatever it shows is rebuilt after the tweaks have run.
                UptModal.Visibility = Visibility.Collapsed;
                await RenderDashboardAsync();
            }
            catch (Exception ex)
            {
                // This catches exceptions from the service as well as the
                // InvalidOperationException thrown for a failed result. The progress panel stays
                // visible with the error text in place of progress, and all three buttons are
                // re-enabled so the user can retry or close.
                ShowNotification(ex.Message, false);
                UptProgressText.Text = "Error: " + ex.Message;
                UptCancelButton.IsEnabled = true;
                UptApplyButton.IsEnabled = true;
                UptRevertButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Revert works on the whole currentUptProfile and ignores the checkbox state, so unchecked
        /// items are reverted too.
        /// </summary>
        private async void UptRevert_Click(object sender, RoutedEventArgs e)
        {
            if (currentUptProfile == null) return;

            // Setup UI
            UptApplyButton.IsEnabled = false;
            UptRevertButton.IsEnabled = false;
            UptCancelButton.IsEnabled = false;
            UptProgressPanel.Visibility = Visibility.Visible;
            // The bar's maximum is the full item count, matching the profile passed to
            // RevertProfileAsync below.
            UptProgressBar.Maximum = currentUptProfile.Items.Count;
            UptProgressBar.Value = 0;

            // This uses the same UI-thread progress pattern as apply, with the text prefixed
            // "Reverting". For example, idx 1 and total 8 produce "[Reverting 1/8] task".
            var progress = new Progress<(int idx, int total, string task)>(p =>
            {
                UptProgressBar.Value = p.idx;
                UptProgressText.Text = $"[Reverting {p.idx}/{p.total}] {p.task}";
            });

            try
            {
                // Unlike apply, revert does not receive systemRestore, and its result is never
                // checked for RequiresRestart; a failed run goes to the error path below.
                var result = await uptService.RevertProfileAsync(currentUptProfile, tweakManager, progress, CancellationToken.None);
                // A failed result is turned into an exception so the catch block below handles it
                // the same way as a thrown error.
                if (!result.Success) throw new InvalidOperationException(result.Message);
                ShowNotification(result.Message, result.Success);
                
                UptProgressText.Text = "✓ Reverted back to default Windows settings!";
                // The one-second pause lets the success text show before the modal closes.
                await Task.Delay(1000, CancellationToken.None);

                // The modal is collapsed before the dashboard is rebuilt, the same order as in
                // apply.
                UptModal.Visibility = Visibility.Collapsed;
                await RenderDashboardAsync();
            }
            catch (Exception ex)
            {
                // This has the same recovery as apply: the error is shown in both the notification
                // and the progress text, and every button is re-enabled.
                ShowNotification(ex.Message, false);
                UptProgressText.Text = "Error: " + ex.Message;
                UptCancelButton.IsEnabled = true;
                UptApplyButton.IsEnabled = true;
                UptRevertButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The body contains no await, so the whole page is built synchronously on the calling
        /// thread and the returned task has already completed.
        /// </summary>
        private async Task RenderProPacksAsync()
        {
            // Clearing first means that opening the page again replaces the cards instead of
            // adding a second set below the old ones.
            ContentPanel.Children.Clear();
            SectionSummary.Text = "Esports Tournament Profiles · Pro Gamer Secret Packs";
            PageStatus.Text = "Pro Packs";
            // The header count is blanked because this page has no item count to show.
            PageCount.Text = string.Empty;

            // ====== LARGE FLAGSHIP CARD ======
            var flagshipCard = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("AccentPanelBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new System.Windows.CornerRadius(16),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 0, 0, 22)
            };

            // A star-sized first column takes all remaining width for the text, while an
            // auto-sized second column shrinks to fit the master button.
            var flagshipGrid = new Grid();
            flagshipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            flagshipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });

            // leftPanel has no Grid.SetColumn call, so it stays in the default column 0.
            var leftPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            
            // Badge
            var badgePanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            // The badge fill uses the same RGB as its border and text, but with alpha 45 of 255,
            // so it draws as a faint tint of the outline colour.
            var tournamentBadge = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(45, 245, 158, 11)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)),
                BorderThickness = new System.Windows.Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                Margin = new Thickness(0, 0, 8, 0),
                Child = new TextBlock
                {
                    Text = "👑 PRO ESPORTS TOURNAMENT PROFILES",
                    FontSize = 10,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11))
                }
            };
            // The badge sits inside a horizontal StackPanel, so it keeps its natural width instead
            // of stretching across the card.
            badgePanel.Children.Add(tournamentBadge);
            leftPanel.Children.Add(badgePanel);

            leftPanel.Children.Add(new TextBlock
            {
                Text = "Pro Gamer Optimization Packs",
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            });

            leftPanel.Children.Add(new TextBlock
            {
                Text = "Curated 1-click profiles modeled after top competitive players. Each pack applies a tailored combination of latency, CPU, and rendering optimizations. You can unselect any tweaks you wish before applying.",
                TextWrapping = TextWrapping.Wrap,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                FontSize = 12.5,
                LineHeight = 18,
                Margin = new Thickness(0, 5, 20, 0)
            });

            flagshipGrid.Children.Add(leftPanel);

            // Right Panel - Master button
            var rightPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The master button does not use a pro card; it is the only entry point to the
            // AllInOne profile on this page.
            var masterButton = new Button
            {
                Content = "🪐 All-In-One Master Pack",
                Background = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                Foreground = System.Windows.Media.Brushes.Black,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Padding = new Thickness(16, 10, 16, 10),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The lambda passes a fixed enum value, so it captures nothing from the loop code
            // further down.
            masterButton.Click += (s, e) => ShowUptModal(OptimizationProfileType.AllInOne);
            rightPanel.Children.Add(masterButton);

            flagshipGrid.Children.Add(rightPanel);
            // Without this call the right panel would stay in column 0 and overlap the left text.
            System.Windows.Controls.Grid.SetColumn(rightPanel, 1);

            // The grid becomes the Border's single child; Border can hold only one element.
            flagshipCard.Child = flagshipGrid;
            ContentPanel.Children.Add(flagshipCard);

            // ====== GRID OF 3 PRO PACKS ======
            var header = new System.Windows.Controls.TextBlock
            {
                Text = "👑 Pro Player Secret Packs (Modeled After Top Competitive Setups)",
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 12)
            };
            ContentPanel.Children.Add(header);

            // Three equal star columns give each pro card one third of the width, whatever the
            // text lengths.
            var proGrid = new Grid { Margin = new Thickness(0, 0, 0, 24) };
            proGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            proGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            proGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // Each tuple's column value controls both the grid column and the card's side margins,
            // so the three entries must use 0, 1 and 2.
            var proProfiles = new List<(string emoji, string title, string badge, string whySecret, string cta, OptimizationProfileType type, int column)>
            {
                ("👑", "Peterbot 0-Delay", "FNCS CHAMPION GRADE",
                    "Extreme raw input response, high-precision timer pacing, pure 1:1 hardware aim, and zero compositor latency.",
                    "⚡ Open 0-Delay Pack",
                    OptimizationProfileType.PeterbotZeroDelay, 0),

                ("⚡", "Clix & Bugha Max FPS", "ENDGAME STABILITY",
                    "DirectX Flip Model presentation, Power Throttling stripper, GameDVR removal, and unlocked aggressive CPU turbo states.",
                    "🚀 Open Max FPS Pack",
                    OptimizationProfileType.ClixMaxFps, 1),

                ("🎮", "Mero Controller Overclock", "ZERO CONTROLLER LAG",
                    "Low-latency controller polling, USB suspend stripper, WASAPI audio acceleration, and hardware RTC timer pacing.",
                    "🎮 Open Controller Pack",
                    OptimizationProfileType.MeroControllerResponse, 2)
            };

            foreach (var pro in proProfiles)
            {
                // The margins leave outer edges flush with the page and a gap between cards.
                // Column 0 gets left 0 and right 6, column 1 gets 6 on both sides, and column 2
                // gets left 6 and right 0, so two adjacent cards are 12 units apart.
                var proCard = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new System.Windows.CornerRadius(14),
                    Padding = new Thickness(16, 16, 16, 16),
                    Margin = new Thickness(pro.column == 0 ? 0 : 6, 0, pro.column == 2 ? 0 : 6, 0)
                };
                // The column is set as an attached property before the card is added to proGrid;
                // the order does not matter because Grid reads it at layout time.
                System.Windows.Controls.Grid.SetColumn(proCard, pro.column);

                var proStack = new StackPanel();

                // Badge
                var prBadgePanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
                // This is the same badge style as the flagship card, at a smaller size with alpha
                // 40.
                var prBadge = new Border
                {
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 245, 158, 11)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)),
                    BorderThickness = new System.Windows.Thickness(1),
                    CornerRadius = new System.Windows.CornerRadius(4),
                    Padding = new Thickness(6, 2, 6, 2),
                    Child = new TextBlock
                    {
                        Text = pro.badge,
                        FontSize = 9,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11))
                    }
                };
                prBadgePanel.Children.Add(prBadge);
                proStack.Children.Add(prBadgePanel);

                // Player name
                proStack.Children.Add(new TextBlock
                {
                    Text = pro.emoji + " " + pro.title,
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                    Margin = new Thickness(0, 0, 0, 6)
                });

                // Description
                proStack.Children.Add(new TextBlock
                {
                    Text = pro.whySecret,
                    FontSize = 11.5,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    LineHeight = 16,
                    Margin = new Thickness(0, 0, 0, 16),
                    MinHeight = 52
                });

                // Pro-pack buttons use the accent brush for their border, while the smaller
                // optimizer buttons further down use the card border brush.
                var packBtn = new Button
                {
                    Content = pro.cta,
                    Background = (System.Windows.Media.Brush)FindResource("SidebarBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    FontSize = 11.5,
                    Padding = new Thickness(12, 8, 12, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // The handler captures this per-iteration local, so each button opens its own
                // pack's profile.
                var targetType = pro.type;
                packBtn.Click += (s, e) => ShowUptModal(targetType);
                proStack.Children.Add(packBtn);

                proCard.Child = proStack;
                // Cards are added in list order, but their on-screen position comes only from the
                // column set on each card.
                proGrid.Children.Add(proCard);
            }

            ContentPanel.Children.Add(proGrid);

            // ====== EXTRA INDIVIDUAL GRID CARDS ======
            var individualHeader = new System.Windows.Controls.TextBlock
            {
                Text = "⚡ Core Specialized One-Click Optimizers",
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 12)
            };
            ContentPanel.Children.Add(individualHeader);

            // Two star columns and three auto rows hold the six optimizer cards; each row is as
            // tall as its taller card.
            var devGrid = new Grid { Margin = new Thickness(0, 0, 0, 18) };
            devGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            devGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            devGrid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            devGrid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            devGrid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });

            // The tuple fields are unnamed, so the loop reads them by position. Item1 is the
            // emoji, Item2 the title, Item3 the description, Item4 the button text, Item5 the
            // profile type, Item6 the column, Item7 the row and Item8 the margin.
            var devProfiles = new[]
            {
                ("🎮", "Maximum FPS Boost", "DirectX Flip presentation, GameDVR removal, and 3D GPU scheduling priority.", "🚀 Optimize FPS", OptimizationProfileType.MaxFps, 0, 0, new Thickness(0,0,6,10)),
                ("🏎️", "Snappy & Fast Windows", "Eliminates UI delay timers, instant right-click menu, and automated SSD TRIM.", "🏎️ Speed Up OS", OptimizationProfileType.SnappyWindows, 1, 0, new Thickness(6,0,0,10)),
                ("🌐", "Mongraal 0-Ping & Wall-Take", "Nagle bypass, 1:1 TCP ACK frequency, CTCP congestion, and NIC interrupt moderation for 0ms wall-takes.", "🌐 Open 0-Ping Pack", OptimizationProfileType.NetworkPing, 0, 1, new Thickness(0,0,6,10)),
                ("🥔", "Potato PC & Ultra Max FPS", "Completely strips Windows transparency, compositor passes, taskbar animations, and background telemetry for maximum raw FPS on low-end hardware.", "🥔 Open Potato Pack", OptimizationProfileType.PotatoMaxFps, 1, 1, new Thickness(6,0,0,10)),
                ("👻", "Phantom Purge & Standby", "Kills background worker loops across Edge, Chrome, Discord, and Steam. Disables startup boost and keeps RAM 100% dedicated to gaming.", "👻 Open Purge Pack", OptimizationProfileType.PhantomPurge, 0, 2, new Thickness(0,0,6,0)),
                ("⚡", "Zero Animation Purge", "Strips window zoom swoops, menu fades, taskbar slides, transparency, and Chrome tab animations for 0ms snappy response.", "⚡ Open Purge Pack", OptimizationProfileType.DeAnimationPurge, 1, 2, new Thickness(6,0,0,0))
            };

            foreach (var dev in devProfiles)
            {
                // The margin comes straight from each entry. Left-column cards have right 6 and
                // right-column cards have left 6, giving a 12-unit gap. Every row except the last
                // has bottom 10.
                var devCard = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new System.Windows.CornerRadius(12),
                    Padding = new Thickness(14, 12, 14, 12),
                    Margin = dev.Item8
                };
                // Item6 and Item7 place the card. Each of the six entries uses a different column
                // and row pair, so no two cards overlap.
                System.Windows.Controls.Grid.SetColumn(devCard, dev.Item6);
                System.Windows.Controls.Grid.SetRow(devCard, dev.Item7);

                // Inside each card, a star column for the text and an auto column for the button
                // keep the button at the right edge while the description wraps.
                var devGridLocal = new Grid();
                devGridLocal.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                devGridLocal.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });

                var devLeftPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                // The title sits in a horizontal StackPanel, so it does not wrap; only the
                // description below it wraps.
                var devTitleStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                devTitleStack.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = dev.Item1 + " " + dev.Item2,
                    FontWeight = System.Windows.FontWeights.Bold,
                    FontSize = 13,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
                });
                devLeftPanel.Children.Add(devTitleStack);

                devLeftPanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = dev.Item3,
                    FontSize = 11,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new Thickness(0, 3, 10, 0)
                });
                // The text panel stays in the default column 0 of the card's inner grid.
                devGridLocal.Children.Add(devLeftPanel);

                var devBtn = new Button
                {
                    Content = dev.Item4,
                    Background = (System.Windows.Media.Brush)FindResource("SidebarBrush"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    FontSize = 11.5,
                    Padding = new Thickness(12, 6, 12, 6),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // As with the pro cards, a per-iteration local is captured so each optimizer
                // button opens its own profile.
                var targetType = dev.Item5;
                devBtn.Click += (s, e) => ShowUptModal(targetType);
                // This moves the button into the card's auto-sized right column.
                System.Windows.Controls.Grid.SetColumn(devBtn, 1);
                devGridLocal.Children.Add(devBtn);

                devCard.Child = devGridLocal;
                devGrid.Children.Add(devCard);
            }

            // devGrid is added last, so the optimizer cards appear below the pro packs in
            // ContentPanel.
            ContentPanel.Children.Add(devGrid);
        }
    }
}
