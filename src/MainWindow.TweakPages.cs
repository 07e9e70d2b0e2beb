/*
 * Builds the WPF cards and headers of the tweak catalogue pages in code. Each compact card first
 * reads the entry's current state from tweakManager, then picks one action button from support,
 * maintenance and applied state, and appends the card to the active grid. The category batch
 * header and the Hone page buttons run apply or revert calls one entry at a time and then rerender
 * the selected category, so the counts follow the new registry state. The Deep Cleaner card keeps
 * its scan results as checkboxes tagged with their categories, and Clean reads them back from
 * those tags, so Clean stays disabled until a scan has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// The tweak pages: compact catalogue cards, the category batch header, the Deep Cleaner card and
/// the Hone Tweaks page, plus the fields the Hone page and the Applied Tweaks inspector share.
/// </summary>
public partial class MainWindow
{
    // Hone Tweaks page; applyAllBtn is also read by the App Optimizer bulk revert.
    private Button applyAllBtn = null!;
    /// <summary>
    /// Assigned only in RenderHoneTweaksAsync, so it is null until the Hone page has been rendered
    /// once.
    /// </summary>
    private Button rollbackHoneBtn = null!;
    /// <summary>
    /// Replaced on every Hone render with the tweaks currently in the "Hone Tweaks" category.
    /// Before the first render it is an empty list, not null.
    /// </summary>
    private List<Tweak> honeTweaks = new();

    // Applied Tweaks inspector: set each time RenderAppliedTweaksInspectorAsync builds the page.
    private StackPanel listContainer = null!;
    /// <summary>
    /// RenderTweakInspectorViewAsync writes this badge and rollbackAllBtn on every scan, so both
    /// must be assigned before that method runs.
    /// </summary>
    private TextBlock countBadgeText = null!;
    private Button rollbackAllBtn = null!;

    /// <summary>
    /// One-row card for a Tweak: Hide when unsupported, Clean for maintenance tasks, Revert when
    /// applied, otherwise Apply (which shows the restart prompt when the tweak needs one).
    /// </summary>
    private async Task AddCompactTemplateTweakCardAsync(Tweak tweak)
    {
        // The state is read once, when the card is built. The card does not update by itself; it
        // only changes when the page is rendered again.
        var state = await tweakManager.CheckStatus(tweak);
        bool applied = state.Status == TweakStatus.Enabled;
        bool isMaintenance = IsMaintenanceTweak(tweak);

        Button action;
        // Branch order matters. An unsupported entry always gets Hide, even if it is a maintenance
        // task. A maintenance task gets Clean even when it reports Enabled, so it never shows
        // Revert.
        if (!tweak.IsSupported)
        {
            action = CreateCompactActionButton("🗑️ Hide", false);
            action.Click += (_, _) => OnDeleteTweak(tweak);
        }
        else if (isMaintenance)
        {
            action = CreateCompactActionButton(applied ? "⚡ Clean Again" : "⚡ Clean Now", true);
            // The button itself is passed to ApplyTweakAsync along with the tweak. Applied
            // maintenance tasks keep an Apply-style action, relabelled "Clean Again".
            action.Click += (_, _) => ApplyTweakAsync(tweak, action);
        }
        else if (applied)
        {
            action = CreateCompactActionButton("↩ Revert", false);
            action.Click += (_, _) => RevertTweak_Click(tweak);
        }
        else
        {
            action = CreateCompactActionButton("⚡ Apply", true);
            // The other branches capture the tweak in a lambda. The named ApplyTweak handler has
            // no such capture, so the tweak is placed on the button's DataContext instead.
            action.DataContext = tweak;
            action.Click += ApplyTweak;
        }

        // Supported maintenance tasks get their own labels, for example "✓ Cleaned" when the
        // status is Enabled. Every other case, including an unsupported maintenance task, uses
        // ProfessionalStatus.
        string status = isMaintenance && tweak.IsSupported ? (applied ? "✓ Cleaned" : "Ready to Clean") : ProfessionalStatus(true, tweak.IsSupported, state.Status, state.Detail);
        AppendCardToActiveGrid(CreateCompactTweakCard(tweak.Title, tweak.Risk, tweak.IsSupported, status, action));
    }

    /// <summary>
    /// One-row card for a TweakDefinition: Hide when unsupported, Restore to stock when applied,
    /// otherwise Apply.
    /// </summary>
    private async Task AddCompactDefinitionTweakCardAsync(TweakDefinition definition)
    {
        // Definitions are checked with DetectAsync, while Tweak objects use CheckStatus. The two
        // kinds of entry go through separate tweakManager paths throughout this file.
        var state = await tweakManager.DetectAsync(definition);
        Button action;
        if (!definition.IsSupported)
        {
            action = CreateCompactActionButton("🗑️ Hide", false);
            action.Click += async (_, _) => await MoveTweakToDeletedVaultAsync(definition);
        }
        else if (state.Status == TweakStatus.Enabled)
        {
            action = CreateCompactActionButton("↩ Restore", false);
            // The restore target is built here as a Disabled state carrying the definition's
            // StockValue. This is the same shape that Revert All passes to RestoreAsync.
            action.Click += async (_, _) => await RestoreTweakAndRefreshAsync(definition, new TweakState(TweakStatus.Disabled, "Stock Configuration", definition.StockValue));
        }
        else
        {
            action = CreateCompactActionButton("⚡ Apply", true);
            action.Click += async (_, _) => await ApplyTweakWithRestartPromptAsync(definition);
        }

        AppendCardToActiveGrid(CreateCompactTweakCard(definition.Name, definition.Risk, definition.IsSupported, ProfessionalStatus(true, definition.IsSupported, state.Status, state.Detail), action));
    }

    /// <summary>
    /// Four columns: the star-width title takes the leftover space, and the risk badge, status text
    /// and action button size to their content. This is why a long title is trimmed with an
    /// ellipsis, with its full text kept in the tooltip.
    /// </summary>
    private Border CreateCompactTweakCard(string title, RiskLevel risk, bool supported, string status, Button action)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleText = new TextBlock { Text = title, ToolTip = title, FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(titleText);

        // The same colours and labels as the risk badge of the full card.
        var (riskColor, riskBgColor, riskLabel) = risk switch
        {
            RiskLevel.Safe => (Color.FromRgb(34, 197, 94), Color.FromArgb(30, 34, 197, 94), "🟢 SAFE"),
            RiskLevel.Low => (Color.FromRgb(56, 189, 248), Color.FromArgb(30, 56, 189, 248), "🟢 LOW"),
            RiskLevel.Medium => (Color.FromRgb(245, 158, 11), Color.FromArgb(30, 245, 158, 11), "🟡 MEDIUM"),
            _ => (Color.FromRgb(239, 68, 68), Color.FromArgb(30, 239, 68, 68), "🔴 ADVANCED")
        };
        // Any risk value not named in the switch falls to the red ADVANCED badge. Each badge
        // background is its own border colour at alpha 30.
        var riskBadge = new Border
        {
            Background = new SolidColorBrush(riskBgColor),
            BorderBrush = new SolidColorBrush(riskColor),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock { Text = riskLabel, FontSize = 8, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(riskColor) }
        };
        Grid.SetColumn(riskBadge, 1);
        grid.Children.Add(riskBadge);

        // The status text is shown in a reddish tint for unsupported entries, and the card border
        // below turns dark red as well.
        var statusText = new TextBlock
        {
            Text = status,
            FontSize = 10.5,
            Foreground = supported ? (Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromRgb(245, 125, 125)),
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(statusText, 2);
        grid.Children.Add(statusText);

        Grid.SetColumn(action, 3);
        grid.Children.Add(action);

        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = supported ? (Brush)FindResource("CardBorderBrush") : new SolidColorBrush(Color.FromRgb(70, 25, 30)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 10, 8),
            Child = grid
        };
    }

    /// <summary>
    /// Each call returns a new button, so handlers attached by one caller never reach another
    /// card's button. Primary buttons use the accent fill with black text.
    /// </summary>
    private Button CreateCompactActionButton(string text, bool primary) => new()
    {
        Content = text,
        Background = primary ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
        BorderBrush = primary ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
        BorderThickness = new Thickness(1),
        Foreground = primary ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
        FontWeight = FontWeights.Bold,
        FontSize = 10.5,
        Padding = new Thickness(10, 4, 10, 4),
        VerticalAlignment = VerticalAlignment.Center,
        Cursor = Cursors.Hand
    };

    /// <summary>
    /// The counts of the category page and its two bulk actions.
    /// </summary>
    private Border CreateCategoryBatchHeader(string category, int total, int safe, int applied, int pending)
    {
        // Counts are passed in by the caller and shown as given; the two buttons do their own
        // status checks when clicked.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        info.Children.Add(new TextBlock { Text = $"⚡ {category} · Batch Actions", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        info.Children.Add(new TextBlock { Text = $"{total} entries · {safe} safe · {applied} applied · {pending} pending", FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 3, 0, 0) });
        grid.Children.Add(info);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var applySafeBtn = CreateCompactActionButton("⚡ Apply All Safe", true);
        var revertAllBtn = CreateCompactActionButton("↩ Revert All", false);
        revertAllBtn.Margin = new Thickness(8, 0, 0, 0);
        buttons.Children.Add(applySafeBtn);
        buttons.Children.Add(revertAllBtn);
        Grid.SetColumn(buttons, 1);
        grid.Children.Add(buttons);

        applySafeBtn.Click += async (_, _) =>
        {
            // Both buttons stay disabled for the whole batch and are not re-enabled in this
            // handler. The rerender in FinishCategoryBatchAsync is what follows the batch.
            applySafeBtn.IsEnabled = revertAllBtn.IsEnabled = false;
            applySafeBtn.Content = "⏳ Applying...";
            int succeeded = 0, failed = 0;
            bool needsRestart = false;
            // Entries are processed one at a time, and each apply is awaited before the next
            // status check. This keeps registry writes from overlapping.
            foreach (var entry in GetCategoryEntries(category))
            {
                // Safe means supported at Low risk or below, as the count above; applied entries
                // are skipped.
                OperationResult? result = null;
                bool restart = false;
                // Risk <= Low takes both Safe and Low. The status check runs only after the
                // cheaper support and risk tests pass, because && stops at the first false. For
                // example, a supported Medium tweak is never checked and never applied.
                if (entry is Tweak tweak && tweak.IsSupported && tweak.Risk <= RiskLevel.Low && (await tweakManager.CheckStatus(tweak)).Status != TweakStatus.Enabled)
                {
                    result = await tweakManager.Apply(tweak);
                    restart = tweak.RequiresRestart;
                }
                else if (entry is TweakDefinition definition && definition.IsSupported && definition.Risk <= RiskLevel.Low && (await tweakManager.DetectAsync(definition)).Status != TweakStatus.Enabled)
                {
                    result = await tweakManager.Apply(definition);
                    restart = definition.RequiresRestart;
                }
                // Skipped entries produce no result and count as neither success nor failure. A
                // category of 6 with 2 already applied and 1 Medium entry can report at most 3
                // outcomes.
                if (result is null) continue;
                if (result.Success) succeeded++; else failed++;
                // A restart is flagged only when an apply succeeded for an entry that needs one. A
                // failed apply of a restart-requiring tweak sets no prompt.
                needsRestart |= result.Success && restart;
            }
            await FinishCategoryBatchAsync($"Apply All Safe ({category})", "Applied", succeeded, failed, needsRestart);
        };

        revertAllBtn.Click += async (_, _) =>
        {
            applySafeBtn.IsEnabled = revertAllBtn.IsEnabled = false;
            revertAllBtn.Content = "⏳ Reverting...";
            int succeeded = 0, failed = 0;
            bool needsRestart = false;
            foreach (var entry in GetCategoryEntries(category))
            {
                OperationResult? result = null;
                bool restart = false;
                // Unlike Apply All Safe, there is no support or risk filter here. Every entry
                // reporting Enabled is reverted, whatever its risk level.
                if (entry is Tweak tweak && (await tweakManager.CheckStatus(tweak)).Status == TweakStatus.Enabled)
                {
                    result = await tweakManager.Revert(tweak);
                    restart = tweak.RequiresRestart;
                }
                else if (entry is TweakDefinition definition && (await tweakManager.DetectAsync(definition)).Status == TweakStatus.Enabled)
                {
                    // Definitions are restored to the stock-valued Disabled state, not reverted
                    // through Revert.
                    result = await tweakManager.RestoreAsync(definition, new TweakState(TweakStatus.Disabled, "Stock Configuration", definition.StockValue));
                    restart = definition.RequiresRestart;
                }
                if (result is null) continue;
                if (result.Success) succeeded++; else failed++;
                needsRestart |= result.Success && restart;
            }
            await FinishCategoryBatchAsync($"Revert All ({category})", "Reverted", succeeded, failed, needsRestart);
        };

        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 14),
            Child = grid
        };
    }

    /// <summary>
    /// Shared ending for both batch buttons in the category header.
    /// </summary>
    private async Task FinishCategoryBatchAsync(string label, string verb, int succeeded, int failed, bool needsRestart)
    {
        // One prompt for the whole batch, however many of its entries need a restart.
        if (needsRestart) ShowRestartPrompt(label);
        // For example, 4 succeeded and 1 failed gives "Applied 4 optimization(s); 1 failed.",
        // shown as a failure notice. A batch that touched nothing gives "✓ Applied 0
        // optimization(s)."
        ShowNotification(failed == 0 ? $"✓ {verb} {succeeded} optimization(s)." : $"{verb} {succeeded} optimization(s); {failed} failed.", failed == 0);
        // It rerenders selectedCategory, the page on screen, rather than the category the batch
        // ran on.
        await RenderCategoryAsync(selectedCategory);
    }

    /// <summary>
    /// Hero card of Storage &amp; Maintenance: scans the junk folders, then cleans the ticked ones.
    /// </summary>
    private Border CreateDeepCleanerCard()
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = "🧹 Deep Cleaner", FontSize = 14.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        stack.Children.Add(new TextBlock { Text = "Measures temp files and GPU shader caches, then deletes the categories you tick. Files in use are skipped.", FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });

        var categoryList = new StackPanel { Margin = new Thickness(0, 10, 0, 10) };
        stack.Children.Add(categoryList);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        var scanBtn = CreateCompactActionButton("🔍 Scan", true);
        var cleanBtn = CreateCompactActionButton("🧹 Clean Selected", false);
        cleanBtn.Margin = new Thickness(8, 0, 0, 0);
        // Clean has no categories to read until a scan has filled the list, so it starts disabled.
        cleanBtn.IsEnabled = false;
        buttons.Children.Add(scanBtn);
        buttons.Children.Add(cleanBtn);
        stack.Children.Add(buttons);

        scanBtn.Click += async (_, _) =>
        {
            scanBtn.IsEnabled = cleanBtn.IsEnabled = false;
            scanBtn.Content = "⏳ Scanning...";
            var result = await cleanerService.ScanAsync();
            // Each scan rebuilds the list, so checkboxes from an earlier scan and their tagged
            // categories are dropped.
            categoryList.Children.Clear();
            foreach (var category in result.Categories)
            {
                categoryList.Children.Add(new CheckBox
                {
                    Content = $"{category.Name} — {category.SizeBytes / 1048576.0:N1} MB ({category.FileCount:N0} files)",
                    ToolTip = category.Description,
                    Tag = category,
                    IsChecked = category.IsSelected,
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    Margin = new Thickness(0, 0, 0, 4)
                });
            }
            scanBtn.Content = "🔍 Scan Again";
            scanBtn.IsEnabled = cleanBtn.IsEnabled = true;
        };

        cleanBtn.Click += async (_, _) =>
        {
            // IsChecked == true leaves out both unchecked and indeterminate boxes. The selection
            // is read before the buttons are disabled, and an empty selection is still passed to
            // CleanAsync.
            var selected = categoryList.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (JunkCategory)c.Tag).ToList();
            scanBtn.IsEnabled = cleanBtn.IsEnabled = false;
            cleanBtn.Content = "⏳ Cleaning...";
            var (freedBytes, filesDeleted) = await cleanerService.CleanAsync(selected);
            ShowNotification($"🧹 Freed {freedBytes / 1048576.0:N1} MB ({filesDeleted:N0} files deleted).", true);
            // The null-conditional call is skipped when no notification service is set.
            notificationService?.OnTempFilesCleaned();
            cleanBtn.Content = "🧹 Clean Selected";
            // The list is not rescanned after cleaning, so the sizes shown are those of the last
            // scan until Scan Again is pressed.
            scanBtn.IsEnabled = cleanBtn.IsEnabled = true;
        };

        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 14),
            Child = stack
        };
    }

    /// <summary>
    /// The Hone Tweaks page: a header with the bulk apply and roll-back buttons, then a full card
    /// for every Tweak of the "Hone Tweaks" category.
    /// </summary>
    private async Task RenderHoneTweaksAsync()
    {
        // The category is matched with ==, so only an exact, case-sensitive "Hone Tweaks" match is
        // included.
        ContentPanel.Children.Clear();
        honeTweaks = tweakManager.Tweaks.Where(t => t.Category == "Hone Tweaks").ToList();

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        info.Children.Add(new TextBlock { Text = "🔧 Hone Tweaks", FontSize = 15, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        info.Children.Add(new TextBlock { Text = $"{honeTweaks.Count} hand-picked registry and power tweaks. Apply All runs the Safe and Low risk ones; Roll Back restores every one to Windows defaults.", FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 12, 0) });
        grid.Children.Add(info);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // New buttons are created on every render, so handlers from an earlier render leave with
        // the old page when ContentPanel is cleared.
        applyAllBtn = CreateCompactActionButton("⚡ Apply All Safe", true);
        rollbackHoneBtn = CreateCompactActionButton("↩ Roll Back All", false);
        rollbackHoneBtn.Margin = new Thickness(8, 0, 0, 0);
        applyAllBtn.Click += ApplyHoneTweaks_Click;
        rollbackHoneBtn.Click += RollbackHoneTweaks_Click;
        buttons.Children.Add(applyAllBtn);
        buttons.Children.Add(rollbackHoneBtn);
        Grid.SetColumn(buttons, 1);
        grid.Children.Add(buttons);

        ContentPanel.Children.Add(new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 14),
            Child = grid
        });

        // Each card is awaited before the next one, so the cards appear in the same order as
        // tweakManager.Tweaks.
        foreach (var tweak in honeTweaks)
        {
            await AddTemplateTweakCardAsync(tweak);
        }
    }

    /// <summary>Re-renders the Dashboard, and only when it is the page on screen.</summary>
    private async Task RefreshDashboardAsync()
    {
        // The selected category is normalized before the comparison, so a refresh happens only
        // when that normalized name equals "Dashboard".
        if (NormalizeCategory(selectedCategory) == "Dashboard")
        {
            await RenderDashboardAsync();
        }
    }

    /// <summary>
    /// Rerenders whichever category is selected at the moment of the call.
    /// </summary>
    private Task RefreshTemplateTabsAsync() => RenderCategoryAsync(selectedCategory);
}
