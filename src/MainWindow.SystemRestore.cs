/*
 * Restore points are managed from two places: an overlay opened from the dashboard and a full page
 * built into ContentPanel. Both load the list through systemRestore.GetRestorePointsAsync and draw
 * it with AddRestorePointRows, which uses CreateRestorePointRow for each entry. Both create points
 * through CreateRestorePointWithToastAsync and then reload their list. The _showAllRestorePoints
 * field is shared by both views and decides whether a list stops at five rows; this code only ever
 * sets it to true. Failed service calls are shown as a toast built by FirstErrorLine.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks;

/// <summary>
/// The System Restore page and the Safety Point overlay: list, create and roll back restore
/// points, open the wizard and reboot into recovery.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Pre-fills both the overlay's name input and the page's name box.
    /// </summary>
    private const string DefaultRestorePointName = "Planet Tweaks Backup";

    /// <summary>
    /// Opens the Safety Point overlay; the dashboard calls it with empty event args.
    /// </summary>
    private void CreateRestorePoint_Click(object sender, RoutedEventArgs e)
    {
        SystemRestoreOverlay.Visibility = Visibility.Visible;
        SafetyPointNameInput.Text = DefaultRestorePointName;
        // The task is discarded so the click returns at once; the overlay is already visible with
        // the default name while the list loads.
        _ = ReloadRestorePointsAsync();
    }

    private async void CreateSafetyPoint_Click(object sender, RoutedEventArgs e)
    {
        await CreateRestorePointWithToastAsync(CreateSafetyPointBtn, SafetyPointNameInput.Text);
        // Reloading only after the create finishes means the new point is in the fetched list.
        await ReloadRestorePointsAsync();
    }

    private void CloseSystemRestoreOverlay_Click(object sender, RoutedEventArgs e) => SystemRestoreOverlay.Visibility = Visibility.Collapsed;

    private async Task ReloadRestorePointsAsync()
    {
        // Old rows are cleared before the await so rows from an earlier load never sit beside the
        // loading panel.
        RestorePointsLoadingPanel.Visibility = Visibility.Visible;
        RestorePointsEmptyText.Visibility = Visibility.Collapsed;
        RestorePointsContainer.Children.Clear();
        var points = await systemRestore.GetRestorePointsAsync();
        RestorePointsCountText.Text = $"{points.Count} restore point(s)";
        // With zero points the empty text shows and AddRestorePointRows adds nothing, so the
        // container stays empty.
        RestorePointsEmptyText.Visibility = points.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        AddRestorePointRows(RestorePointsContainer, points);
        RestorePointsLoadingPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Shared by the overlay and the page button: the button shows "Creating…" while Windows
    /// takes the checkpoint, and the result becomes a toast.
    /// </summary>
    private async Task CreateRestorePointWithToastAsync(Button button, string name)
    {
        // The original content is kept, whatever its type, so the button returns to its own label
        // after the "Creating…" state.
        var label = button.Content;
        button.IsEnabled = false;
        button.Content = "Creating…";
        var result = await systemRestore.CreateRestorePointAsync(name);
        if (result.Success) ShowNotification($"🛡️ Restore point '{name}' created");
        else ShowNotification(FirstErrorLine(result), false);
        button.Content = label;
        button.IsEnabled = true;
    }

    /// <summary>
    /// Splits stderr on '\n' and trims each piece, which also strips a trailing '\r'. For example,
    /// "\r\nAccess denied.\r\n" gives "Access denied.". If every line is blank, the exit-code
    /// message is used.
    /// </summary>
    private static string FirstErrorLine(CommandResult result)
        => result.StandardError.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0)
           ?? $"The command failed (exit code {result.ExitCode}).";

    /// <summary>
    /// Adds the newest 5 rows (all of them once _showAllRestorePoints is set) and a "Show all N" button.
    /// </summary>
    private void AddRestorePointRows(Panel target, List<RestorePointInfo> points)
    {
        // Take(5) keeps the first five in the order the service returns them. The page labels that
        // order newest first.
        foreach (var p in _showAllRestorePoints ? points : points.Take(5))
            target.Children.Add(CreateRestorePointRow(p));
        // The button only appears when rows were cut off. For example, 7 points give 5 rows plus
        // "Show all 7", while 5 points give 5 rows and no button.
        if (_showAllRestorePoints || points.Count <= 5) return;

        var showAll = new Button
        {
            Content = $"Show all {points.Count}", Margin = new Thickness(0, 6, 0, 0), Padding = new Thickness(12, 4, 12, 4),
            HorizontalAlignment = HorizontalAlignment.Center, Cursor = Cursors.Hand
        };
        // The click sets the flag first, so the recursive call adds every row and returns before
        // adding another button. Clear also removes this button. The lambda captures the same
        // points list, so no reload happens.
        showAll.Click += (_, _) =>
        {
            _showAllRestorePoints = true;
            target.Children.Clear();
            AddRestorePointRows(target, points);
        };
        target.Children.Add(showAll);
    }

    /// <summary>
    /// Column 0 is star-sized for the title and date, and column 1 is auto-sized for the Restore
    /// button, so long descriptions wrap instead of pushing the button out.
    /// </summary>
    private Border CreateRestorePointRow(RestorePointInfo p)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var info = new StackPanel();
        var title = new WrapPanel();
        title.Children.Add(new TextBlock
        {
            Text = p.Description, FontSize = 13, FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 8, 0), TextWrapping = TextWrapping.Wrap
        });
        // The accent badge is added only for points whose IsPlanetTweaks flag is set. It sits
        // after the description in the same WrapPanel.
        if (p.IsPlanetTweaks)
        {
            title.Children.Add(new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"), BorderBrush = (Brush)FindResource("AccentBrush"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4), Padding = new Thickness(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "PLANET TWEAKS", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            });
        }
        info.Children.Add(title);
        info.Children.Add(new TextBlock
        {
            Text = $"{p.DisplayDate}  ·  #{p.SequenceNumber}", FontSize = 11,
            Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 3, 0, 0)
        });
        grid.Children.Add(info);

        var restore = new Button
        {
            Content = "↩️ Restore", Padding = new Thickness(12, 4, 12, 4), VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0), Cursor = Cursors.Hand
        };
        restore.Click += async (_, _) =>
        {
            // Any answer other than Yes returns before the service is called, so nothing is rolled
            // back.
            var answer = MessageBox.Show(
                $"Roll Windows back to restore point #{p.SequenceNumber} '{p.Description}' ({p.DisplayDate})?\n\n" +
                "Windows restarts to finish the restore. Save your work first.",
                "Restore Windows", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (answer != MessageBoxResult.Yes) return;
            // Disabling the button keeps a second click from starting another restore of the same
            // point while the first call runs. It is re-enabled after success or failure.
            restore.IsEnabled = false;
            var result = await systemRestore.RestoreToPointAsync(p.SequenceNumber);
            if (result.Success) ShowNotification($"↩️ Restoring to point #{p.SequenceNumber} — Windows will restart");
            else ShowNotification(FirstErrorLine(result), false);
            restore.IsEnabled = true;
        };
        Grid.SetColumn(restore, 1);
        grid.Children.Add(restore);

        return new Border
        {
            Background = (Brush)FindResource("SidebarBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 6), Child = grid
        };
    }

    /// <summary>
    /// A page card like the Windows Tools cards, with a bold title over its content.
    /// </summary>
    private Border CreateSystemPageCard(string title, UIElement content)
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = title, FontSize = 13.5, FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 10)
        });
        stack.Children.Add(content);
        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12), Padding = new Thickness(15, 13, 15, 12),
            Margin = new Thickness(0, 0, 0, 12), MaxWidth = 820, Child = stack
        };
    }

    private Button CreateSystemPageButton(string text, Thickness margin) => new()
    {
        Content = text, Background = (Brush)FindResource("SidebarBrush"), BorderBrush = (Brush)FindResource("AccentBrush"),
        BorderThickness = new Thickness(1), Foreground = (Brush)FindResource("AccentBrush"), FontWeight = FontWeights.Bold,
        FontSize = 11, Padding = new Thickness(13, 5, 13, 5), Margin = margin, Cursor = Cursors.Hand
    };

    /// <summary>
    /// All three cards are built before the first await, so the page shows at once with a loading
    /// line. Only the list card's contents change once the points arrive.
    /// </summary>
    private async Task RenderSystemRestoreCategoryAsync()
    {
        ContentPanel.Children.Clear();
        SectionSummary.Text = "Loading restore points…";

        // Create card: a name box and the same create-and-toast the overlay uses.
        var createRow = new Grid();
        createRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        createRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var nameBox = new TextBox
        {
            Text = DefaultRestorePointName, Padding = new Thickness(8, 5, 8, 5), VerticalContentAlignment = VerticalAlignment.Center,
            Background = (Brush)FindResource("InputBg"), Foreground = (Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"), CaretBrush = (Brush)FindResource("TextPrimaryBrush")
        };
        createRow.Children.Add(nameBox);
        var createBtn = CreateSystemPageButton("+ Create Restore Point", new Thickness(8, 0, 0, 0));
        // After the create finishes, the whole page is rebuilt rather than only the list, so the
        // name box also resets to the default name.
        createBtn.Click += async (_, _) =>
        {
            await CreateRestorePointWithToastAsync(createBtn, nameBox.Text);
            await RenderSystemRestoreCategoryAsync();
        };
        Grid.SetColumn(createBtn, 1);
        createRow.Children.Add(createBtn);
        ContentPanel.Children.Add(CreateSystemPageCard("🛡️  Create a Restore Point", createRow));

        // Tools card: the Windows wizard and the advanced recovery reboot.
        var tools = new WrapPanel();
        var wizardBtn = CreateSystemPageButton("🧭 Open Restore Wizard", new Thickness(0, 0, 8, 0));
        wizardBtn.Click += (_, _) =>
        {
            // LaunchRestoreWizard reports failure by returning false, which becomes an error
            // toast.
            if (!systemRestore.LaunchRestoreWizard()) ShowNotification("Could not open the System Restore wizard (rstrui.exe).", false);
        };
        tools.Children.Add(wizardBtn);
        var recoveryBtn = CreateSystemPageButton("⚙️ Reboot to Advanced Recovery", new Thickness(0));
        recoveryBtn.Click += async (_, _) =>
        {
            var answer = MessageBox.Show(
                "Windows restarts now into the advanced recovery options. Save your work first.\n\nRestart now?",
                "Advanced Recovery", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (answer != MessageBoxResult.Yes) return;
            // Only reached after the user confirms. On success the toast is shown while Windows
            // begins its restart.
            var result = await systemRestore.RebootToAdvancedRecoveryAsync();
            if (result.Success) ShowNotification("⚙️ Restarting into Advanced Recovery…");
            else ShowNotification(FirstErrorLine(result), false);
        };
        tools.Children.Add(recoveryBtn);
        ContentPanel.Children.Add(CreateSystemPageCard("🛠  Recovery Tools", tools));

        // List card: a loading line until PowerShell answers, then the rows newest first.
        var list = new StackPanel();
        list.Children.Add(new TextBlock { Text = "Loading restore points...", FontSize = 12, Foreground = (Brush)FindResource("MutedBrush") });
        var listCard = CreateSystemPageCard("📜  Restore Points", list);
        ContentPanel.Children.Add(listCard);

        // The check that follows compares the listCard reference. A re-render from the create
        // button also replaces listCard, so an older load stops the same way and does not
        // overwrite the newer page.
        var points = await systemRestore.GetRestorePointsAsync();
        // The user may have left the page while the points loaded.
        if (!ContentPanel.Children.Contains(listCard)) return;
        SectionSummary.Text = $"{points.Count} restore points · newest first";
        list.Children.Clear();
        // No rows and no "Show all" button are added in the empty case. The message points to
        // System Protection being off as one possible cause.
        if (points.Count == 0)
            list.Children.Add(new TextBlock
            {
                Text = "No restore points found — System Protection may be off.", FontSize = 12,
                Foreground = (Brush)FindResource("MutedBrush"), TextWrapping = TextWrapping.Wrap
            });
        else AddRestorePointRows(list, points);
    }
}
