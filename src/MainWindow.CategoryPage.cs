/*
 * Builds the main window's content for the selected sidebar category and the vault that lists
 * hidden sidebar tabs. RenderCategoryAsync picks one path per call. If the search box has text, it
 * searches every catalog item. Otherwise, if the normalized category has its own renderer, it
 * hands off to that. Any other category gets a paged catalog listing built from
 * GetCategoryEntries. The listing and search paths share the window's currentPage and totalPages
 * fields and filter both Tweak and TweakDefinition items against appSettings.DeletedTweaks. The
 * vault's restore buttons change appSettings.DeletedSidebarTabs, save it, call BuildNavigation and
 * redraw the vault, so the list always reflects the saved collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds the hidden-tabs vault in StudioDynamicHost from scratch on each call. The restore
    /// handlers call it again after changing the collection, so the header count and rows never go
    /// stale.
    /// </summary>
    private void RenderStudioHiddenVault()
    {
        StudioDynamicHost.Children.Clear();

        StackPanel headerBox = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        headerBox.Children.Add(new TextBlock { Text = "HIDDEN TABS VAULT", FontSize = 9.0, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") });
        // The count is read when the vault is drawn. After a restore, the redraw shows the new
        // number.
        headerBox.Children.Add(new TextBlock { Text = $"Hidden Sidebar Tabs ({appSettings.DeletedSidebarTabs.Count})", FontSize = 15.0, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 2, 0, 0) });
        headerBox.Children.Add(new TextBlock { Text = "Tabs hidden from the main sidebar are stored here. Restore any tab with 1-click.", FontSize = 10.5, Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 2, 0, 0) });
        StudioDynamicHost.Children.Add(headerBox);

        // With no hidden tabs, the method returns before the Restore All button is added, so that
        // button only appears when at least one tab is hidden.
        if (appSettings.DeletedSidebarTabs.Count == 0)
        {
            // The green is a fixed RGB colour rather than a theme resource, so it does not follow
            // theme changes.
            StudioDynamicHost.Children.Add(new TextBlock 
            { 
                Text = "✓ No hidden tabs. All sidebar navigation categories are currently active.", 
                FontSize = 11.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                Margin = new Thickness(0, 16, 0, 0)
            });
            return;
        }

        Button restoreAllBtn = new Button
        {
            Content = "🔄 Restore All Hidden Tabs",
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontSize = 10.5,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(10, 5, 10, 5),
            Margin = new Thickness(0, 0, 0, 10),
            Cursor = Cursors.Hand
        };
        restoreAllBtn.Click += async (_, _) =>
        {
            // The collection is emptied and saved before BuildNavigation runs, so the rebuilt
            // sidebar sees every tab as restored.
            appSettings.DeletedSidebarTabs.Clear();
            await appSettings.SaveAsync();
            BuildNavigation();
            ShowNotification("All hidden tabs restored!", true);
            // Redrawing the vault with the now-empty collection lands in the "No hidden tabs"
            // early return.
            RenderStudioHiddenVault();
        };
        StudioDynamicHost.Children.Add(restoreAllBtn);

        // The loop runs over a ToList copy, and each iteration gets its own tab variable. Each
        // row's restore handler therefore captures its own tab name, not the last one in the loop.
        foreach (var tab in appSettings.DeletedSidebarTabs.ToList())
        {
            var tabRow = new Border
            {
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6.0),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 5)
            };

            var grid = new Grid();
            // The star column takes all spare width for the tab name, and the auto column sizes to
            // the restore button, which keeps the button pinned to the right edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var tabName = new TextBlock { Text = tab, FontSize = 12.0, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(tabName, 0);
            grid.Children.Add(tabName);

            var restoreBtn = new Button
            {
                Content = "↩️ Restore to Sidebar",
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                FontSize = 10.0,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(9, 3, 9, 3),
                Cursor = Cursors.Hand
            };
            restoreBtn.Click += async (_, _) =>
            {
                // Only this row's tab is removed. The save, navigation rebuild and vault redraw
                // then follow the same order as Restore All.
                appSettings.DeletedSidebarTabs.Remove(tab);
                await appSettings.SaveAsync();
                BuildNavigation();
                ShowNotification($"Restored '{tab}'.", true);
                RenderStudioHiddenVault();
            };
            Grid.SetColumn(restoreBtn, 1);
            grid.Children.Add(restoreBtn);

            tabRow.Child = grid;
            StudioDynamicHost.Children.Add(tabRow);
        }
    }

    /// <summary>
    /// Renders one category into ContentPanel. Any exception from any branch, including the
    /// dedicated renderers, is caught and replaced with an error card that offers a retry.
    /// </summary>
    private async Task RenderCategoryAsync(string rawCategory)
    {
        try
        {
            // Called first on every render, before any branch runs. The card loops below call
            // BeginTweakTwoColumnGrid, so each Begin from an earlier render is followed by this
            // End before new content is built.
            EndTweakTwoColumnGrid();
            // rawCategory is kept unchanged for the banner calls and the error message. Every
            // comparison below uses the normalized name.
            string category = NormalizeCategory(rawCategory);
            if (MacroTesterTopBtn != null)
            {
                // This is set before the search check, so in search mode the button's visibility
                // still follows the underlying category.
                MacroTesterTopBtn.Visibility = (category == "Macros") ? Visibility.Visible : Visibility.Collapsed;
            }
            if (ContentScrollViewer != null)
            {
                // Only the AI assistant page turns off the outer vertical scrollbar. Every other
                // page gets Auto.
                ContentScrollViewer.VerticalScrollBarVisibility = (category == "Planet AI Assistant") ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
            // A non-blank trimmed query takes priority over the category: the search branch always
            // returns, so no category renderer runs while the search box has text.
            string query = SearchBox.Text.Trim();
            if (!string.IsNullOrWhiteSpace(query))
            {
                ContentPanel.Children.Clear();
                PageEyebrow.Text = "UNIVERSAL SEARCH RESULTS";
                PageTitle.Text = "🔍 Results for \"" + query + "\"";
                if (CategoryHeaderGrid != null)
                {
                    CategoryHeaderGrid.Visibility = Visibility.Collapsed;
                }
                if (PaginationGrid != null)
                {
                    PaginationGrid.Visibility = Visibility.Visible;
                }
                // A tweak is hidden if any DeletedTweaks entry equals its title or its id,
                // ignoring case. For example, a deleted entry "dns boost" hides a tweak titled
                // "DNS Boost". The one-element category array fills the tags argument, which
                // definitions fill with their own Tags.
                IEnumerable<object> searchTweakMatches = tweakManager.Tweaks
                    .Where(tweak => !appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Title, StringComparison.OrdinalIgnoreCase) || d.Equals(tweak.Id, StringComparison.OrdinalIgnoreCase)))
                    .Where(tweak => MatchesQuery(query, tweak.Title, tweak.Description, tweak.Category, new[] { tweak.Category }))
                    .Select(tweak => (object)tweak);
                IEnumerable<object> searchDefinitionMatches = tweakManager.Definitions
                    .Where(x => !appSettings.DeletedTweaks.Any(d => d.Equals(x.Name, StringComparison.OrdinalIgnoreCase) || d.Equals(x.Id, StringComparison.OrdinalIgnoreCase)))
                    .Where(x => MatchesQuery(query, x.Name, x.Description, x.Category, x.Tags))
                    .Select(x => (object)x);
                // Tweaks are placed before definitions, so that order decides which items land on
                // which page. ToList runs the filters once, so Count and the later Skip/Take work
                // on the same snapshot.
                List<object> merged = searchTweakMatches.Concat(searchDefinitionMatches).ToList();
                // The double cast avoids integer division. If PageSize were 10, 23 matches give
                // Ceiling(2.3) = 3 pages. Zero matches give Max(1, 0) = 1, so the pager reads "1 /
                // 1" instead of "1 / 0".
                int searchPageCount = Math.Max(1, (int)Math.Ceiling((double)merged.Count / PageSize));
                // totalPages is a field, so the value outlives this call and is shared with the
                // rest of the window.
                totalPages = searchPageCount;
                // The page number may be left over from another view, so it is clamped into
                // 1..searchPageCount before use. Otherwise Skip could return nothing.
                currentPage = Math.Clamp(currentPage, 1, searchPageCount);
                PageStatus.Text = $"Page {currentPage}";
                PageCount.Text = $"{currentPage} / {searchPageCount}";
                SectionSummary.Text = $"Found {merged.Count} match(es) across all categories";
                // With no matches, the method returns before BeginTweakTwoColumnGrid, leaving only
                // the empty-state card in the panel.
                if (merged.Count == 0)
                {
                    Border empty = new Border
                    {
                        Background = (Brush)FindResource("PanelBrush"),
                        BorderBrush = (Brush)FindResource("CardBorderBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(14.0),
                        Padding = new Thickness(30),
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    StackPanel emptyPanel = new StackPanel
                    {
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                    emptyPanel.Children.Add(new TextBlock
                    {
                        Text = "No optimizations found matching \"" + query + "\"",
                        FontSize = 16.0,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("TextPrimaryBrush"),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    emptyPanel.Children.Add(new TextBlock
                    {
                        Text = "Try searching for 'Timer', 'DNS', 'Nvidia', 'RAM', 'FPS', 'FilterKeys', 'MSI', or 'Telemetry'.",
                        FontSize = 12.0,
                        Foreground = (Brush)FindResource("TextSecondaryBrush"),
                        Margin = new Thickness(0, 6, 0, 14),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    Button clearSearchBtn = new Button
                    {
                        Content = "Clear Search",
                        Padding = new Thickness(16, 8, 16, 8),
                        Background = (Brush)FindResource("AccentBrush"),
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Cursor = Cursors.Hand
                    };
                    // Clearing the text and re-rendering drops out of search mode and returns to
                    // the category that was selected before the search; SelectNavigation puts back
                    // its title and header, which search mode replaced.
                    clearSearchBtn.Click += async delegate
                    {
                        SelectNavigation(selectedCategory);
                        SearchBox.Text = "";
                        await RenderCategoryAsync(selectedCategory);
                    };
                    emptyPanel.Children.Add(clearSearchBtn);
                    empty.Child = emptyPanel;
                    ContentPanel.Children.Add(empty);
                    return;
                }
                BeginTweakTwoColumnGrid();
                // The page window starts at (currentPage - 1) * PageSize. With PageSize 10, page 2
                // skips 10 items and takes items 11 to 20; the last page may be shorter.
                foreach (object entry in merged.Skip((currentPage - 1) * PageSize).Take(PageSize))
                {
                    // merged holds only Tweak and TweakDefinition objects, so these two type tests
                    // cover every entry.
                    if (entry is Tweak tweak)
                    {
                        await AddCompactTemplateTweakCardAsync(tweak);
                    }
                    else if (entry is TweakDefinition definition)
                    {
                        await AddCompactDefinitionTweakCardAsync(definition);
                    }
                }
                return;
            }
            // The category checks run top to bottom and the first match returns. Because several
            // later checks use Contains, a name matching more than one of them goes to whichever
            // comes first; for example, a name containing both "Debloat" and "Random" reaches the
            // Debloat branch.
            if (category == "Dashboard")
            {
                await RenderDashboardAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Pro Packs")
            {
                await RenderProPacksAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            // This is a substring match, so any normalized name containing "Hone Tweaks" comes
            // here. Unlike most branches, it does not call CheckAndInjectHiddenTabBanner.
            if (category == "Hone Tweaks" || category.Contains("Hone Tweaks"))
            {
                await RenderHoneTweaksAsync();
                return;
            }
            if (category == "Planet Profiles")
            {
                await RenderPlanetProfilesAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Latency Lab")
            {
                await RenderLatencyLabAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Game Booster")
            {
                await RenderGameBoosterAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "App Optimizer")
            {
                await RenderAppOptimizerAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Custom Crosshair")
            {
                await RenderCrosshairAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Planet AI Assistant")
            {
                await RenderAiAssistantAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            // Only the branches from here down get ContentPanel cleared by this method. The
            // branches above call their renderer without this Clear.
            ContentPanel.Children.Clear();
            // The exact "Custom Crosshair" name was already handled above, so it never reaches the
            // "Input & Crosshair" substring test here.
            if (category == "Keyboard Manager" || category == "Input & Crosshair" || category.Contains("Keyboard Manager") || category.Contains("Input & Crosshair"))
            {
                await RenderKeyboardManagerAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "MSI & USB Latency")
            {
                await RenderMsiLatencyAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Macros")
            {
                await RenderMacrosAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Windows Tools")
            {
                await RenderWindowsToolsAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "DNS Optimizer" || category.Contains("DNS Optimizer"))
            {
                await RenderDnsOptimizerAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Applied Tweaks" || category.Contains("Applied Tweaks"))
            {
                await RenderAppliedTweaksInspectorAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Debloat" || category.Contains("Debloat"))
            {
                await RenderDebloatTabAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Spec Switcher")
            {
                await RenderSpecSwitcherAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Random" || category.Contains("Random"))
            {
                await RenderRandomHubAndSubTabsAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "System Restore")
            {
                await RenderSystemRestoreCategoryAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Settings")
            {
                RenderSettings();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            if (category == "Logs")
            {
                await RenderLogsAsync();
                CheckAndInjectHiddenTabBanner(rawCategory, category);
                return;
            }
            // The Deleted Tabs and Customize Tabs branches return without calling
            // CheckAndInjectHiddenTabBanner.
            if (category == "Deleted Tabs" || category.StartsWith("Deleted Tabs") || category.Contains("Deleted Tabs"))
            {
                await RenderDeletedTabsAsync();
                return;
            }
            if (category == "Customize Tabs" || category == "Customize" || category.Contains("Customize Tabs"))
            {
                await RenderCustomizeTabsAsync();
                return;
            }
            // Any category not claimed by a dedicated renderer becomes a plain catalog listing of
            // its matching Tweak and TweakDefinition entries.
            List<object> items = GetCategoryEntries(category);
            int safeCount = 0;
            int appliedCount = 0;
            // The counts cover every entry in the category, not just the current page. Each status
            // check is awaited one at a time, so the cost grows with the category's size on every
            // render and page change.
            foreach (object entry in items)
            {
                if (entry is Tweak tweak)
                {
                    // An entry counts as safe only if its risk is Low or lower and it
                    // is supported on this system.
                    if (tweak.Risk <= RiskLevel.Low && tweak.IsSupported)
                    {
                        safeCount++;
                    }
                    // Plain tweaks are checked with CheckStatus and definitions with DetectAsync.
                    // An entry counts as applied only when the status is exactly Enabled.
                    if ((await tweakManager.CheckStatus(tweak)).Status == TweakStatus.Enabled)
                    {
                        appliedCount++;
                    }
                }
                else if (entry is TweakDefinition definition)
                {
                    if (definition.Risk <= RiskLevel.Low && definition.IsSupported)
                    {
                        safeCount++;
                    }
                    if ((await tweakManager.DetectAsync(definition)).Status == TweakStatus.Enabled)
                    {
                        appliedCount++;
                    }
                }
            }
            // Pending is total minus applied, floored at zero. For example, 12 entries with 5
            // enabled give 7 pending.
            int pendingCount = Math.Max(0, items.Count - appliedCount);
            int pageCount = Math.Max(1, (int)Math.Ceiling((double)items.Count / PageSize));
            totalPages = pageCount;
            // Clamping keeps a page number left over from a longer category in range. For example,
            // page 4 in a category with 2 pages becomes page 2.
            currentPage = Math.Clamp(currentPage, 1, pageCount);
            PageStatus.Text = $"Page {currentPage}";
            PageCount.Text = $"{currentPage} / {pageCount}";
            SectionSummary.Text = $"{items.Count} catalog entries · {appliedCount} active on system";
            // The batch header shows only on the first page of a non-empty category, so later
            // pages start straight with cards.
            if (currentPage == 1 && items.Count > 0)
            {
                ContentPanel.Children.Add(CreateCategoryBatchHeader(category, items.Count, safeCount, appliedCount, pendingCount));
            }
            // Each of these extra cards appears only on page 1 of its own category, above the
            // two-column grid of entries.
            if (category == "Storage & Maintenance" && currentPage == 1)
            {
                ContentPanel.Children.Add(CreateDeepCleanerCard());
            }
            else if (category == "CPU" && currentPage == 1)
            {
                ContentPanel.Children.Add(CreateCpuAffinityHeroCard());
            }
            BeginTweakTwoColumnGrid();
            foreach (object entry in items.Skip((currentPage - 1) * PageSize).Take(PageSize))
            {
                if (entry is Tweak tweak)
                {
                    await AddCompactTemplateTweakCardAsync(tweak);
                }
                else if (entry is TweakDefinition definition)
                {
                    await AddCompactDefinitionTweakCardAsync(definition);
                }
            }
            // The banner call comes after the cards are added, so it runs against the finished
            // page.
            CheckAndInjectHiddenTabBanner(rawCategory, category);
        }
        catch (Exception categoryLoadException)
        {
            // The panel is cleared first so the error card replaces whatever was partly drawn
            // before the exception.
            ContentPanel.Children.Clear();
            Border border = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14.0),
                Padding = new Thickness(24),
                Margin = new Thickness(0, 10, 0, 0)
            };
            StackPanel stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = "⚠️ Category Load Error",
                FontSize = 16.0,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(239, 68, 68))
            });
            stack.Children.Add(new TextBlock
            {
                Text = "Could not load '" + rawCategory + "': " + categoryLoadException.Message,
                FontSize = 12.0,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 6, 0, 12),
                TextWrapping = TextWrapping.Wrap
            });
            Button retryBtn = new Button
            {
                Content = "🔄 Retry",
                Padding = new Thickness(16, 8, 16, 8),
                Background = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.Hand
            };
            // Retry re-renders the same raw category. If the search box still has text, the retry
            // runs the search branch instead.
            retryBtn.Click += async delegate
            {
                await RenderCategoryAsync(rawCategory);
            };
            stack.Children.Add(retryBtn);
            border.Child = stack;
            ContentPanel.Children.Add(border);
        }
    }

    /// <summary>
    /// Collects the catalog entries for a normalized category name. Both lists use the same
    /// case-insensitive DeletedTweaks filter as search, and tweaks come before definitions.
    /// </summary>
    private List<object> GetCategoryEntries(string category)
    {
        IEnumerable<object> tweakMatches = tweakManager.Tweaks
            .Where(tweak => !appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Title, StringComparison.OrdinalIgnoreCase) || d.Equals(tweak.Id, StringComparison.OrdinalIgnoreCase)))
            .Where(tweak => tweak.Category == category || NormalizeCategory(tweak.Category) == category)
            .Select(tweak => (object)tweak);
        IEnumerable<object> definitionMatches = tweakManager.Definitions
            .Where(x => !appSettings.DeletedTweaks.Any(d => d.Equals(x.Name, StringComparison.OrdinalIgnoreCase) || d.Equals(x.Id, StringComparison.OrdinalIgnoreCase)))
            .Where(x => x.Category == category || NormalizeCategory(x.Category) == category)
            .Select(x => (object)x);
        // The combined list is built once, so the caller's counting loop and its Skip/Take paging
        // work on the same list.
        return tweakMatches.Concat(definitionMatches).ToList();
    }
}
