/*
 * Runs the user-facing tweak actions for the main window: recording a tweak as deleted, applying a
 * single tweak, bulk applying or reverting the Hone group, and building tool cards that run an
 * async maintenance action. Each handler follows the same order. It disables its button and shows
 * progress text, awaits the tweak manager or action, posts a notification, and then re-renders the
 * affected view. State shared across handlers is appSettings, selectedCategory and honeTweaks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;
using WpfApplication = System.Windows.Application;

namespace planet_tweaks;

public partial class MainWindow
{
    /// <summary>
    /// Deletion only records the title. The check is case-insensitive, so a title already stored
    /// with different casing returns early without saving or re-rendering.
    /// </summary>
    private async void OnDeleteTweak(Tweak tweak)
    {
        if (appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Title, StringComparison.OrdinalIgnoreCase))) return;
        appSettings.DeletedTweaks.Add(tweak.Title);
        // The settings are persisted before the navigation and category view are rebuilt from
        // them.
        await appSettings.SaveAsync();

        BuildNavigation();
        ShowNotification($"🗑️ '{tweak.Title}' moved to Deleted Tweaks Vault.", true);
        await RenderCategoryAsync(selectedCategory);
    }

    /// <summary>
    /// The button is disabled and relabelled here but never re-enabled in this method. The category
    /// view is re-rendered once the tweak finishes.
    /// </summary>
    private async void ApplyTweakAsync(Tweak tweak, Button cleanNow)
    {
        cleanNow.IsEnabled = false;
        cleanNow.Content = "Cleaning...";
        var result = await tweakManager.Apply(tweak);
        // A failed result shows its Error text, or the fixed fallback message when Error is null.
        ShowNotification(result.Success ? $"{tweak.Title} completed successfully!" : result.Error ?? "Operation failed", result.Success);
        await RenderCategoryAsync(selectedCategory);
    }

    private async void ApplyHoneTweaks_Click(object sender, RoutedEventArgs e)
    {
        applyAllBtn.IsEnabled = false;
        applyAllBtn.Content = "Applying...";
        var appliedCount = 0;

        // Only Safe and Low risk tweaks are applied, one at a time, each awaited before the next.
        // Only successes are counted: with 5 eligible tweaks and 1 failure, the message reads
        // "Applied 4".
        foreach (var tweak in honeTweaks.Where(t => t.Risk is RiskLevel.Safe or RiskLevel.Low))
        {
            var result = await tweakManager.Apply(tweak);
            if (result.Success) appliedCount++;
        }

        // The notification is flagged as success even when the count is zero.
        ShowNotification($"✓ Applied {appliedCount} Hone optimizations!", true);
        await RenderHoneTweaksAsync();
    }

    private async void RollbackHoneTweaks_Click(object sender, RoutedEventArgs e)
    {
        rollbackHoneBtn.IsEnabled = false;
        rollbackHoneBtn.Content = "Restoring...";
        var restoredCount = 0;

        // Revert runs for every tweak in the group regardless of risk, so it also reverts tweaks
        // that the bulk apply skips.
        foreach (var tweak in honeTweaks)
        {
            // Reverts run one after another, and only successful results raise restoredCount.
            var result = await tweakManager.Revert(tweak);
            if (result.Success) restoredCount++;
        }

        ShowNotification($"✓ Restored {restoredCount} Hone optimizations to Windows defaults!", true);
        await RenderHoneTweaksAsync();
    }

    /// <summary>
    /// Builds a card and places it in a grid cell. With no margin given, a column-0 card gets an 8
    /// right gap and any other column an 8 left gap, both with 12 below. Column span is set only
    /// when above 1.
    /// </summary>
    private Border BuildToolCard(string icon, string title, string description, string actionText, Func<Action<string>, Task<ToolRunResult>> runAction, int col, int row, int colSpan = 1, Thickness? margin = null)
    {
        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = margin ?? new Thickness(col == 0 ? 0 : 8, 0, col == 0 ? 8 : 0, 12)
        };
        Grid.SetColumn(card, col);
        Grid.SetRow(card, row);
        if (colSpan > 1) Grid.SetColumnSpan(card, colSpan);

        var inner = new StackPanel();
        var headerRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        headerRow.Children.Add(new TextBlock { Text = icon, FontSize = 16, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center });
        headerRow.Children.Add(new TextBlock { Text = title, FontSize = 14, FontWeight = System.Windows.FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
        inner.Children.Add(headerRow);
        inner.Children.Add(new TextBlock { Text = description, FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10), LineHeight = 16, MinHeight = 34 });

        var statusBlock = new TextBlock { Text = "Ready to run", FontSize = 11, Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 0, 0, 8), TextWrapping = System.Windows.TextWrapping.Wrap };
        inner.Children.Add(statusBlock);

        var runBtn = new Button
        {
            Content = actionText,
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = System.Windows.FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 7, 14, 7),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = System.Windows.Input.Cursors.Hand
        };

        // The button stays disabled while the action runs. The finally block re-enables it after
        // success, failure or an exception.
        runBtn.Click += async (_, _) =>
        {
            try
            {
                runBtn.IsEnabled = false;
                statusBlock.Foreground = (Brush)FindResource("AccentBrush");
                statusBlock.Text = "⏳ Running maintenance operation...";

                // The progress callback goes through Dispatcher.Invoke, so runAction can report
                // from a non-UI thread and still update the status text.
                var result = await runAction(msg => Dispatcher.Invoke(() => statusBlock.Text = msg));

                // Green for success, red for failure. The exception path below uses the same red.
                statusBlock.Foreground = result.Success
                    ? new SolidColorBrush(Color.FromRgb(74, 222, 128))
                    : new SolidColorBrush(Color.FromRgb(248, 113, 113));
                statusBlock.Text = result.Summary;
                ShowNotification(result.Summary, result.Success);
            }
            catch (Exception ex)
            {
                statusBlock.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
                statusBlock.Text = $"Error: {ex.Message}";
                ShowNotification($"Error: {ex.Message}", false);
            }
            finally
            {
                runBtn.IsEnabled = true;
            }
        };

        inner.Children.Add(runBtn);
        card.Child = inner;
        return card;
    }

    private async void ExecuteBoost_Click(object sender, RoutedEventArgs e)
    {
        // Boost simply re-renders the game booster view.
        await RenderGameBoosterAsync();
    }

    private List<TaskProcessInfo> GetLiveProcessInventory()
    {
        // The user's excluded process list from settings is passed so the service can leave those
        // processes out of the inventory.
        return gameBoosterService.GetLiveTaskProcessInventory(appSettings.UserExcludedProcesses);
    }
}
