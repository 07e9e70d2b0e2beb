/*
 * Builds the Windows Tools page as a two-column grid of cards and handles the tweak card buttons.
 * Each tool card's button runs a WindowsToolsHelper call that returns a success flag and a
 * message, which ShowNotification displays. One card navigates to the System Restore category
 * instead of calling a helper. The tweak actions call tweakManager or update
 * appSettings.DeletedTweaks, report the outcome, then re-render selectedCategory so the page shows
 * the new state.
 */
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace planet_tweaks;

public partial class MainWindow : Window
{

    // ─── Windows Tools Page ───────────────────────────────────────────────────
    private Task RenderWindowsToolsAsync()
    {
        // Clearing first means a re-render, such as the one after the mouse toggle, replaces the
        // page instead of adding a second copy below it.
        ContentPanel.Children.Clear();

        // Each tuple holds the icon, title, badge, description, button text and click action, and
        // its position in the array sets its place in the grid. The mouse toggle discards the
        // helper's third value and re-renders this page so the card reflects the new setting.
        var tools = new[]
        {
            ("🔄", "Restart Explorer",    "Maintenance", "Instantly reboot Windows Explorer to fix glitched taskbars or hanging Start menus.", "Restart",   new Action(() => { var (ok, msg) = WindowsToolsHelper.RestartExplorer(); ShowNotification(msg, ok); })),
            ("🌐", "Flush DNS & Winsock", "Network",     "Clear corrupted DNS cache and reset Winsock to resolve completely offline Fortnite hitches.", "Run", new Action(() => { var (ok, msg) = WindowsToolsHelper.FlushDnsAndWinsock(); ShowNotification(msg, ok); })),
            ("🖱️", "Fortnite Mouse",      "Peripherals", "Toggle Windows mouse acceleration on or off for consistent Fortnite aim.", "Toggle", new Action(() => { var (ok, msg, _) = WindowsToolsHelper.ToggleFortniteMouseAcceleration(); ShowNotification(msg, ok); _ = RenderWindowsToolsAsync(); })),
            ("📋", "Clear Clipboard",     "Helpers",     "Instantly empties the system clipboard buffer memory.", "Clean",   new Action(() => { var (ok, msg) = WindowsToolsHelper.ClearClipboard(); ShowNotification(msg, ok); })),
            ("⚙️", "Device Manager",      "Hardware",    "Launch Windows Device Manager console to disable problematic background hardware and hidden devices.", "Launch", new Action(() => { var (ok, msg) = WindowsToolsHelper.LaunchDeviceManager(); ShowNotification(msg, ok); })),
            ("🔓", "God Mode",            "Unlocking",   "Open the God Mode folder — Control Panel + Administrative Tools + Display + Sound + all 250+ settings in one folder.", "Activate", new Action(() => { var (ok, msg) = WindowsToolsHelper.OpenGodMode(); ShowNotification(msg, ok); })),
            ("🛡", "System Restore Points","Recovery",   "List all existing restore points with full details, create new points manually, or delete existing restore points.", "Open", new Action(() => { _ = NavigateToCategoryAsync("🛡\uFE0F System Restore"); }))
        };

        // The outer panel and the grid below share the same 820 maximum width, so the header text
        // and the cards line up.
        var outerPanel = new StackPanel { MaxWidth = 820, HorizontalAlignment = HorizontalAlignment.Stretch };
        ContentPanel.Children.Add(outerPanel);

        outerPanel.Children.Add(new TextBlock
        {
            Text = "🛠  Windows Tools", FontSize = 18, FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 4)
        });
        outerPanel.Children.Add(new TextBlock
        {
            Text = "One-click Windows repair, configuration and utility tools.",
            FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 20), TextWrapping = TextWrapping.Wrap
        });

        var actionsGrid = new Grid { MaxWidth = 820 };
        // Two equal star columns split the width evenly between the left and right cards.
        actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        outerPanel.Children.Add(actionsGrid);

        // The local function captures toolIdx and increments it on each call, so the cards fill
        // the grid row by row in call order.
        int toolIdx = 0;
        void AddToolCard(string icon, string title, string badge, string desc, string btnText, Action onClick)
        {
            // For example, index 4 gives row 2 and column 0. The seven tools need four rows, and
            // the last row has one card in column 0.
            int row = toolIdx / 2;
            int col = toolIdx % 2;
            toolIdx++;

            // Rows are added only when a card needs one, and each is Auto height so it fits its
            // tallest card.
            while (actionsGrid.RowDefinitions.Count <= row)
                actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Column 0 gets a right margin of 6 and column 1 a left margin of 6, which leaves a
            // 12-unit gap between the columns. Each card also gets a bottom margin of 10.
            var border = new Border
            {
                Background      = (Brush)FindResource("PanelBrush"),
                BorderBrush     = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(12),
                Padding         = new Thickness(15, 13, 15, 12),
                Margin          = col == 0 ? new Thickness(0, 0, 6, 10) : new Thickness(6, 0, 0, 10)
            };

            var grid = new Grid();
            // The star row takes the text and the Auto row holds the button, which keeps the
            // button in the bottom row of the card.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var leftStack = new StackPanel();

            // Row 1: Icon + Title + Badge
            var titleWrap = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
            titleWrap.Children.Add(new TextBlock
            {
                Text = icon + "  " + title, FontSize = 13.5, FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 8, 2)
            });
            titleWrap.Children.Add(new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"), BorderBrush = (Brush)FindResource("AccentBrush"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4), Padding = new Thickness(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = badge, FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            });
            leftStack.Children.Add(titleWrap);

            // Row 2: Description full width
            leftStack.Children.Add(new TextBlock
            {
                Text = desc, FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"),
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 10)
            });

            Grid.SetRow(leftStack, 0);
            grid.Children.Add(leftStack);

            var btn = new Button
            {
                Content         = btnText,
                Background      = (Brush)FindResource("SidebarBrush"),
                BorderBrush     = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                Foreground      = (Brush)FindResource("AccentBrush"),
                FontWeight      = FontWeights.Bold,
                FontSize        = 11,
                Padding         = new Thickness(13, 5, 13, 5),
                HorizontalAlignment = HorizontalAlignment.Right,
                Cursor          = System.Windows.Input.Cursors.Hand
            };
            // The handler ignores the sender and event arguments and just runs the action the card
            // was built with.
            btn.Click += (_, _) => onClick();
            Grid.SetRow(btn, 1);
            grid.Children.Add(btn);

            border.Child = grid;
            Grid.SetRow(border, row);
            Grid.SetColumn(border, col);
            actionsGrid.Children.Add(border);
        }

        foreach (var (icon, title, badge, desc, btnText, onClick) in tools)
            AddToolCard(icon, title, badge, desc, btnText, onClick);

        // All the work is synchronous, so the method returns an already completed task to match
        // its Task signature.
        return Task.CompletedTask;
    }

    // ─── Tweak card actions ───────────────────────────────────────────────────
    private async Task ApplyTweakWithRestartPromptAsync(TweakDefinition tweak)
    {
        // The second argument is passed as its default value.
        var result = await tweakManager.Apply(tweak, default);
        // On success the result's Message is shown. On failure its Error is shown, or "Operation
        // failed" when Error is null.
        ShowNotification(result.Success ? result.Message : result.Error ?? "Operation failed", result.Success);
        // The restart prompt appears only when the apply succeeded and the tweak is flagged as
        // needing a restart.
        if (result.Success && tweak.RequiresRestart)
            ShowRestartPrompt(tweak.Title);
        await RenderCategoryAsync(selectedCategory);
    }

    private async Task RunCleanNowAsync(Button cleanNow, TweakDefinition tweak)
    {
        // The button is disabled and relabeled before the await, which blocks repeated clicks
        // during the clean. This method never re-enables it or restores its text.
        cleanNow.IsEnabled = false;
        cleanNow.Content = "Cleaning...";
        var result = await tweakManager.Apply(tweak, default);
        // On success the tweak's title is shown with "completed!", not the result's Message.
        ShowNotification(result.Success ? tweak.Title + " completed!" : result.Error ?? "Operation failed", result.Success);
        await RenderCategoryAsync(selectedCategory);
    }

    private async Task MoveTweakToDeletedVaultAsync(TweakDefinition tweak)
    {
        // Names are compared case-insensitively. A tweak already in the vault returns at once,
        // with no save, no navigation rebuild and no notification.
        if (appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Name, StringComparison.OrdinalIgnoreCase)))
            return;

        // The name is added and the settings are saved before the navigation is rebuilt from them.
        appSettings.DeletedTweaks.Add(tweak.Name);
        await appSettings.SaveAsync();
        BuildNavigation();
        ShowNotification("🗑\uFE0F '" + tweak.Name + "' moved to Deleted Tweaks Vault.", true);
        await RenderCategoryAsync(selectedCategory);
    }

    private async Task RestoreTweakAndRefreshAsync(TweakDefinition tweak, TweakState state)
    {
        // The caller-supplied state is passed through to RestoreAsync, and the result is reported
        // the same way as in the apply paths.
        var result = await tweakManager.RestoreAsync(tweak, state);
        ShowNotification(result.Success ? result.Message : result.Error ?? "Operation failed", result.Success);
        await RenderCategoryAsync(selectedCategory);
    }

    private async Task ApplyTweakAndRefreshAsync(TweakDefinition tweak)
    {
        // This path calls ApplyAsync instead of Apply and shows no restart prompt, unlike
        // ApplyTweakWithRestartPromptAsync.
        var result = await tweakManager.ApplyAsync(tweak);
        ShowNotification(result.Success ? result.Message : result.Error ?? "Operation failed", result.Success);
        await RenderCategoryAsync(selectedCategory);
    }
}
