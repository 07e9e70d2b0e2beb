/*
 * Builds the Game Booster page: a disabled-state card when the setting is off, otherwise a header
 * with Boost and Refresh buttons followed by one card per process entry from
 * GetLiveProcessInventory. Each row gets a small scope object that carries its process, its
 * checkbox and the page-level BoosterPageScope into its click handlers. BoosterPageScope keeps
 * every (checkbox, process) pair, so the Boost handler can read all rows' tick states after the
 * page is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow
{
    /// <summary>
    /// The Game Booster page: the session's processes with a kill box each, Boost and Refresh in
    /// the header, and an End Task button per row.
    /// </summary>
    private async Task RenderGameBoosterAsync()
    {
        // The Game Booster branch of RenderCategoryAsync runs before its shared clear, and Boost,
        // End Task and Refresh re-render here, so the page clears the panel itself.
        ContentPanel.Children.Clear();
        SectionSummary.Text = "Game Booster · Background Task Terminator";
        PageStatus.Text = "Game Booster";
        PageCount.Text = string.Empty;

        // With the setting off, the method returns after the placeholder card, before the header
        // is built or the process inventory is read.
        if (!appSettings.EnableGameBooster)
        {
            ContentPanel.Children.Add(new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(22, 18, 22, 18),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = "🚀 Process Table Hidden", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") },
                        new TextBlock { Text = "The Game Booster process table is off (0.00ms overhead). Turn on \"Game Booster & Process Table\" in Settings › Performance Engines to list and end background tasks.", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 6, 0, 0) }
                    }
                }
            });
            return;
        }

        var headerBorder = new Border
        {
            Background = (Brush)FindResource("AccentPanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 18, 22, 18),
            Margin = new Thickness(0, 0, 0, 20)
        };
        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        titleStack.Children.Add(new TextBlock { Text = "🚀 Pre-Match Game Booster", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        titleStack.Children.Add(new TextBlock
        {
            Text = "Ends the ticked background tasks of your session, locks the timer resolution to 0.500ms and purges standby RAM. Untick a task to always keep it open; protected system and game processes are never ended.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 12,
            Margin = new Thickness(0, 4, 18, 0)
        });
        headerGrid.Children.Add(titleStack);

        var actionsPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var boostBtn = new Button
        {
            Content = "🚀 Boost Now",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = new SolidColorBrush(Color.FromRgb(7, 11, 18)),
            FontWeight = FontWeights.Bold,
            FontSize = 12,
            Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(0, 0, 0, 8)
        };
        var refreshBtn = new Button { Content = "🔄 Refresh", Padding = new Thickness(14, 6, 14, 6) };
        // Refresh is subscribed to the window's ExecuteBoost_Click rather than to a handler on
        // this page's scope objects.
        refreshBtn.Click += ExecuteBoost_Click;
        actionsPanel.Children.Add(boostBtn);
        actionsPanel.Children.Add(refreshBtn);
        Grid.SetColumn(actionsPanel, 1);
        headerGrid.Children.Add(actionsPanel);
        headerBorder.Child = headerGrid;
        ContentPanel.Children.Add(headerBorder);

        // Listing every process reads each one's module and window, so it runs off the UI thread.
        var processes = await Task.Run(GetLiveProcessInventory);
        // The list starts empty and is filled by the loop below, which has no await, so it is
        // complete before any click on Boost can run on the UI thread.
        var scope = new BoosterPageScope { owner = this, boostBtn = boostBtn, checkItems = new List<(CheckBox, TaskProcessInfo)>() };
        boostBtn.Click += scope.BoostBtn_Click;

        // An empty inventory adds no cards, so only the header remains.
        foreach (var p in processes)
        {
            var card = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 6)
            };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var row = new TaskRowScope { process = p, booster = scope };
            // The initial tick comes from IsSelectedToClose; protected entries get a disabled box,
            // so their tick state cannot be changed from the page.
            var cb = new CheckBox
            {
                IsChecked = p.IsSelectedToClose,
                IsEnabled = !p.IsProtected,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            };
            // The check scope links the checkbox to its row scope, which holds the process entry
            // and the shared page scope, so the click handler can reach all three.
            var check = new TaskRowCheckScope { checkBox = cb, row = row };
            cb.Click += check.ExcludeTask_Chk_Handler;
            // The same CheckBox instance is stored here and in the row's check scope, so a tick
            // change made through the handler is also seen through checkItems.
            scope.checkItems.Add((cb, p));
            grid.Children.Add(cb);

            var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // Only one tag is shown, checked in order: protected, then kept open, then app. A
            // protected entry that is also user-excluded therefore shows only the PROTECTED tag.
            string tag = p.IsProtected ? "  🔒 PROTECTED" : p.IsUserExcluded ? "  🛡️ KEPT OPEN" : p.IsApp ? "  🪟 APP" : string.Empty;
            info.Children.Add(new TextBlock
            {
                Text = $"{p.DisplayName}{(p.ProcessCount > 1 ? $" ({p.ProcessCount})" : string.Empty)}{tag}",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush")
            });
            info.Children.Add(new TextBlock
            {
                Text = $"{p.ProcessName}.exe · {p.MemoryMb} MB{(string.IsNullOrEmpty(p.WindowTitle) ? string.Empty : " · " + p.WindowTitle)}",
                FontSize = 11,
                Foreground = (Brush)FindResource("MutedBrush"),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            Grid.SetColumn(info, 1);
            grid.Children.Add(info);

            // End Task gets the process name and the row's check scope, so its handler can reach
            // that row's checkbox as well.
            var endTask = new EndTaskScope { targetProcName = p.ProcessName, check = check };
            var endBtn = new Button
            {
                Content = "End Task",
                IsEnabled = !p.IsProtected,
                Padding = new Thickness(12, 5, 12, 5),
                VerticalAlignment = VerticalAlignment.Center
            };
            endBtn.Click += endTask.EndTaskbtn_Click;
            Grid.SetColumn(endBtn, 2);
            grid.Children.Add(endBtn);

            card.Child = grid;
            ContentPanel.Children.Add(card);
        }
    }

    private sealed partial class BoosterPageScope
    {
        /// <summary>
        /// These fields are declared null! and are all assigned by the object initializer in
        /// RenderGameBoosterAsync before the Boost handler is attached.
        /// </summary>
        public MainWindow owner = null!;
        public Button boostBtn = null!;
        public List<(CheckBox, TaskProcessInfo)> checkItems = null!;
    }
}
