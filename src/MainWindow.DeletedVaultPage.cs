/*
 * Builds the vault page, which lists everything the user has hidden and lets them bring it back.
 * It clears the shared ContentPanel and writes the page counters. It then adds a card of hidden
 * sidebar tabs from appSettings.DeletedSidebarTabs and a card of hidden tweaks from
 * appSettings.DeletedTweaks, and finally appends the pre-launch vault section. Each tweak key is
 * resolved against tweakManager's live tweaks and definitions through a TweakKeyMatcher. The row
 * and header buttons route to navigation, to the restore helpers, or to an inline handler that
 * clears, saves, rebuilds the sidebar and calls this method again to redraw.
 */
using System;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Text.Json;
using System.Net.Http;
using System.Linq;
using System.Security.Principal;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds the whole page from the current settings each time it runs, so any handler that
    /// changes a vault list can refresh the view simply by awaiting this method again. The method
    /// has no awaits of its own; its async signature only lets callers and handlers await it
    /// uniformly.
    /// </summary>
    private async Task RenderDeletedTabsAsync()
    {
        // Clearing first matters because this method is re-entered from the restore handlers.
        // Without it, each refresh would stack a second copy of every card below the old ones.
        ContentPanel.Children.Clear();
        SectionSummary.Text = $"{appSettings.DeletedSidebarTabs.Count} Hidden Tab(s) · {appSettings.DeletedTweaks.Count} Hidden Tweak(s) in Vault";
        PageStatus.Text = "VAULT ACTIVE";
        // The item total adds all three vaults together. For example, 2 hidden tabs, 3 hidden
        // tweaks and 1 hidden pre-launch app give "6 ITEMS".
        PageCount.Text = $"{appSettings.DeletedSidebarTabs.Count + appSettings.DeletedTweaks.Count + PreLaunchService.Instance.HiddenVaultCount} ITEMS";
        // This summary includes the pre-launch count alongside the tab and tweak counts, so the
        // three figures line up with the three sections rendered below.
        SectionSummary.Text = $"{appSettings.DeletedSidebarTabs.Count} Hidden Tab(s) · {appSettings.DeletedTweaks.Count} Hidden Tweak(s) · {PreLaunchService.Instance.HiddenVaultCount} Hidden Pre-Launch App(s)";

        // Outer card for the hidden-tabs section; its header, divider and either the empty state
        // or the row list are stacked inside it.
        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(24, 20, 24, 22),
            Margin = new Thickness(0, 0, 0, 16)
        };

        var stack = new StackPanel();

        // Header
        var header = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        // The star column lets the title and description take all the width the buttons leave
        // over. The auto column sizes itself to the buttons on the right.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The left header side stacks the purple section tag and count, the heading, and a
        // wrapping explanation of what Open and Restore do.
        var headerLeft = new StackPanel();
        var tagBlock = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        var tagBg = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(40, 168, 85, 247)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 8, 0)
        };
        tagBg.Child = new TextBlock
        {
            Text = "🗑️ DELETED TABS VAULT",
            FontSize = 9.5,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(192, 132, 252))
        };
        tagBlock.Children.Add(tagBg);
        tagBlock.Children.Add(new TextBlock
        {
            Text = $"{appSettings.DeletedSidebarTabs.Count} Tab(s) Hidden",
            FontSize = 11,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Center
        });

        headerLeft.Children.Add(tagBlock);
        headerLeft.Children.Add(new TextBlock
        {
            Text = "Deleted Tabs & Sidebar Space Saver",
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });
        headerLeft.Children.Add(new TextBlock
        {
            Text = "These tabs are hidden from your sidebar to keep your navigation clean and spacious. Click any tab below to open and use it immediately (it will remain in this vault), or click 'Restore' to return it to your sidebar.",
            FontSize = 12,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 18
        });

        header.Children.Add(headerLeft);

        var headerRight = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The customize button is always shown, even when the vault is empty, so reordering stays
        // reachable from this page.
        var customizeBtn = new Button
        {
            Content = "📐 Customize & Reorder",
            Padding = new Thickness(14, 9, 14, 9),
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = Cursors.Hand
        };
        // Navigates by category title. The string must match the title the navigation code uses
        // for the customize page, or the click will not land there.
        customizeBtn.Click += async (_, _) => await NavigateToCategoryAsync("📐 Customize Tabs");
        headerRight.Children.Add(customizeBtn);

        // Restore All appears only when at least one tab is hidden, so an empty vault shows no
        // action that would do nothing.
        if (appSettings.DeletedSidebarTabs.Count > 0)
        {
            var restoreAllBtn = new Button
            {
                Content = "↩️ Restore All Tabs",
                Padding = new Thickness(16, 9, 16, 9),
                Background = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Cursor = Cursors.Hand
            };
            // Restoring and refreshing the sidebar are left to RestoreAllSidebarTabsAsync. This
            // handler only forwards the click.
            restoreAllBtn.Click += async (_, _) => await RestoreAllSidebarTabsAsync();
            headerRight.Children.Add(restoreAllBtn);
        }

        // Only the right side needs an explicit column; headerLeft stays in the default column 0,
        // the star column.
        Grid.SetColumn(headerRight, 1);
        header.Children.Add(headerRight);

        stack.Children.Add(header);

        var divider = new Border
        {
            Height = 1,
            Background = (Brush)FindResource("CardBorderBrush"),
            Margin = new Thickness(0, 0, 0, 16),
            Opacity = 0.5
        };
        stack.Children.Add(divider);

        // Empty state: when no tabs are hidden, a centred placeholder explains how to hide a tab
        // instead of showing an empty list.
        if (appSettings.DeletedSidebarTabs.Count == 0)
        {
            var emptyBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(30),
                Margin = new Thickness(0, 10, 0, 10)
            };

            var emptyStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            emptyStack.Children.Add(new TextBlock { Text = "✨", FontSize = 32, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) });
            emptyStack.Children.Add(new TextBlock
            {
                Text = "No Deleted Tabs in Vault",
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            emptyStack.Children.Add(new TextBlock
            {
                Text = "Double right-click any tab in the sidebar at any time to hide it here and save sidebar space.",
                FontSize = 12,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            emptyBorder.Child = emptyStack;
            stack.Children.Add(emptyBorder);
        }
        else
        {
            var listStack = new StackPanel();
            // Iterates a copy taken with ToList, so the rows reflect the list as it stood at
            // render time. Each row's title is captured by its own handlers.
            foreach (var tabTitle in appSettings.DeletedSidebarTabs.ToList())
            {
                // GetTabInfo supplies the icon and description shown for the tab; the row's title
                // text is the stored title itself.
                var tabInfo = GetTabInfo(tabTitle);

                var rowBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(14, 18, 23)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(30, 35, 48)),
                    BorderThickness = new Thickness(1.2),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(16, 14, 16, 14),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // Three columns per row: a fixed-size icon box, a star column for title and
                // description, and an auto column for the buttons.
                var rowGrid = new Grid();
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var iconBox = new Border
                {
                    Width = 42,
                    Height = 42,
                    CornerRadius = new CornerRadius(10),
                    Background = new SolidColorBrush(Color.FromRgb(22, 26, 38)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(40, 46, 65)),
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(0, 0, 14, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = tabInfo.Icon,
                        FontSize = 18,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                rowGrid.Children.Add(iconBox);

                var infoStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };
                // Each title gets a small grey HIDDEN badge beside it, marking that the tab is not
                // currently in the sidebar.
                titleLine.Children.Add(new TextBlock { Text = tabTitle, FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
                titleLine.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "HIDDEN",
                        FontSize = 8.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("TextSecondaryBrush")
                    }
                });

                infoStack.Children.Add(titleLine);
                infoStack.Children.Add(new TextBlock
                {
                    Text = tabInfo.Description,
                    FontSize = 11.5,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = TextWrapping.Wrap
                });

                // The info stack goes in the middle star column; the icon box stays in the default
                // column 0.
                Grid.SetColumn(infoStack, 1);
                rowGrid.Children.Add(infoStack);

                var actionStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) };

                var openBtn = new Button
                {
                    Content = "⚡ Open Tab",
                    Padding = new Thickness(14, 7, 14, 7),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    FontSize = 11.5,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 8, 0),
                    Cursor = Cursors.Hand
                };
                // Opening a tab selects it in navigation and renders its category. The vault list
                // is never touched, so the tab keeps its place here and stays hidden from the
                // sidebar.
                openBtn.Click += async (_, _) =>
                {
                    SelectNavigation(tabTitle);
                    await RenderCategoryAsync(tabTitle);
                };
                actionStack.Children.Add(openBtn);

                var restoreBtn = new Button
                {
                    Content = "↩️ Restore",
                    Padding = new Thickness(14, 7, 14, 7),
                    Background = new SolidColorBrush(Color.FromArgb(40, 168, 85, 247)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(192, 132, 252)),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11.5,
                    Cursor = Cursors.Hand
                };
                // Since C# 5 each foreach pass gets a fresh tabTitle, so every Restore button
                // restores its own row's tab and not the last one in the loop.
                restoreBtn.Click += async (_, _) => await RestoreSidebarTabAsync(tabTitle);
                actionStack.Children.Add(restoreBtn);

                // The actions sit in the third auto column, which is sized to the two buttons so
                // they never wrap under the description.
                Grid.SetColumn(actionStack, 2);
                rowGrid.Children.Add(actionStack);

                rowBorder.Child = rowGrid;
                listStack.Children.Add(rowBorder);
            }
            stack.Children.Add(listStack);
        }

        card.Child = stack;
        // The tabs card is added first, which fixes the page order as tabs, then tweaks, then
        // pre-launch apps.
        ContentPanel.Children.Add(card);

        // Deleted Tweaks Vault Card
        var tweaksCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(24, 20, 24, 22),
            Margin = new Thickness(0, 0, 0, 16)
        };

        var tweaksStack = new StackPanel();

        // The tweaks header uses the same star and auto split as the tabs header, so the two cards
        // line up visually.
        var tweaksHeader = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        tweaksHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        tweaksHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var tweaksHeaderLeft = new StackPanel();
        var tweaksTagBlock = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        var tweaksTagBg = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(40, 56, 189, 248)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 8, 0)
        };
        tweaksTagBg.Child = new TextBlock
        {
            Text = "⚡ DELETED TWEAKS VAULT",
            FontSize = 9.5,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248))
        };
        tweaksTagBlock.Children.Add(tweaksTagBg);
        tweaksTagBlock.Children.Add(new TextBlock
        {
            Text = $"{appSettings.DeletedTweaks.Count} Tweak(s) Hidden",
            FontSize = 11,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Center
        });

        tweaksHeaderLeft.Children.Add(tweaksTagBlock);
        tweaksHeaderLeft.Children.Add(new TextBlock
        {
            Text = "Deleted & Unsupported Tweaks Vault",
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });
        tweaksHeaderLeft.Children.Add(new TextBlock
        {
            Text = "These tweaks have been hidden from your active categories (e.g. unsupported on your hardware or manually deleted). Click 'Restore' to return any tweak to its category view, or click 'Restore All Tweaks' to unhide all.",
            FontSize = 12,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 18
        });

        tweaksHeader.Children.Add(tweaksHeaderLeft);

        var tweaksHeaderRight = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // As with tabs, the bulk restore button only exists when something is hidden.
        if (appSettings.DeletedTweaks.Count > 0)
        {
            var restoreAllTweaksBtn = new Button
            {
                Content = "↩️ Restore All Tweaks",
                Padding = new Thickness(16, 9, 16, 9),
                Background = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Cursor = Cursors.Hand
            };
            // The count is read before Clear, so the message reports how many were restored. For
            // example, 4 hidden tweaks give "All 4 tweak(s) restored". The save is awaited before
            // the sidebar is rebuilt, and the page then redraws itself into its empty state.
            restoreAllTweaksBtn.Click += async (_, _) =>
            {
                var count = appSettings.DeletedTweaks.Count;
                appSettings.DeletedTweaks.Clear();
                await appSettings.SaveAsync();
                // BuildNavigation runs after the settings are saved, so the rebuilt sidebar
                // reflects the cleared tweak list.
                BuildNavigation();
                ShowNotification($"↩️ All {count} tweak(s) restored to their categories.", success: true);
                await RenderDeletedTabsAsync();
            };
            tweaksHeaderRight.Children.Add(restoreAllTweaksBtn);
        }

        Grid.SetColumn(tweaksHeaderRight, 1);
        tweaksHeader.Children.Add(tweaksHeaderRight);

        tweaksStack.Children.Add(tweaksHeader);

        var tweaksDivider = new Border
        {
            Height = 1,
            Background = (Brush)FindResource("CardBorderBrush"),
            Margin = new Thickness(0, 0, 0, 16),
            Opacity = 0.5
        };
        tweaksStack.Children.Add(tweaksDivider);

        // Empty state for tweaks, pointing the user to the settings action that fills this vault.
        if (appSettings.DeletedTweaks.Count == 0)
        {
            var emptyTweaksBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(26),
                Margin = new Thickness(0, 6, 0, 6)
            };

            var emptyTweaksStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            emptyTweaksStack.Children.Add(new TextBlock { Text = "✨", FontSize = 28, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) });
            emptyTweaksStack.Children.Add(new TextBlock
            {
                Text = "No Deleted Tweaks in Vault",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            emptyTweaksStack.Children.Add(new TextBlock
            {
                Text = "Use 'Delete All Unsupported Tweaks' in Settings to cleanly filter out tweaks your hardware doesn't support.",
                FontSize = 11.5,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            emptyTweaksBorder.Child = emptyTweaksStack;
            tweaksStack.Children.Add(emptyTweaksBorder);
        }
        else
        {
            var listStack = new StackPanel();
            // Each stored entry is a tweak key. The loop runs over a snapshot of the settings
            // list, like the tabs loop above.
            foreach (var tweakKey in appSettings.DeletedTweaks.ToList())
            {
                // The matcher carries the key and this window. Its two methods serve as the
                // FirstOrDefault predicates below, and the same instance is handed to the restorer
                // so that lookup and restore use one matching rule.
                var matcher = new TweakKeyMatcher { tweakKey = tweakKey, owner = this };
                // The lookup runs against both the loaded tweaks and the raw definitions, because
                // a key may match one, both or neither.
                var tweak = tweakManager.Tweaks.FirstOrDefault(matcher.MatchesTweak);
                var def = tweakManager.Definitions.FirstOrDefault(matcher.MatchesDefinition);
                // Each display field falls back from the live tweak to the definition to a
                // default. A key that matches nothing shows the raw key as its title, with
                // category "Custom" and the text "Custom hidden tweak."
                var title = tweak?.Title ?? def?.Name ?? tweakKey;
                var category = tweak?.Category ?? def?.Category ?? "Custom";
                var description = tweak?.Description ?? def?.Description ?? "Custom hidden tweak.";
                // Unmatched keys default to unsupported, so a tweak that cannot be resolved is
                // flagged with the red warning badge rather than passing as supported.
                var isSupported = tweak?.IsSupported ?? def?.IsSupported ?? false;

                var rowBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(14, 18, 23)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(30, 35, 48)),
                    BorderThickness = new Thickness(1.2),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(16, 12, 16, 12),
                    Margin = new Thickness(0, 0, 0, 8)
                };

                // Two columns per tweak row: a star column for the text and an auto column for the
                // restore button.
                var rowGrid = new Grid();
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Info stack
                var infoStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };
                // The row title is the resolved title, which is the raw key when neither lookup
                // matched.
                titleLine.Children.Add(new TextBlock { Text = title, FontSize = 13.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
                // The category badge uses ToUpperInvariant, so "Privacy" becomes "PRIVACY" the
                // same way under every system culture.
                titleLine.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(30, 56, 189, 248)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = category.ToUpperInvariant(),
                        FontSize = 8.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248))
                    }
                });

                // The red warning badge is added only for tweaks not supported on this machine.
                // Supported tweaks show just the category badge.
                if (!isSupported)
                {
                    titleLine.Children.Add(new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(30, 239, 68, 68)),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(6, 1, 6, 1),
                        Margin = new Thickness(6, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new TextBlock
                        {
                            Text = "⚠️ UNSUPPORTED ON THIS PC",
                            FontSize = 8.5,
                            FontWeight = FontWeights.Bold,
                            Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113))
                        }
                    });
                }

                infoStack.Children.Add(titleLine);
                // The description wraps. Its right margin of 10 keeps the text clear of the
                // restore button in the next column.
                infoStack.Children.Add(new TextBlock
                {
                    Text = description,
                    FontSize = 11.5,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 2, 10, 0)
                });

                // The info stack is placed without SetColumn, so it lands in column 0, the star
                // column.
                rowGrid.Children.Add(infoStack);

                // Restore button
                var restoreBtn = new Button
                {
                    Content = "↩️ Restore to Category",
                    Padding = new Thickness(14, 7, 14, 7),
                    Background = new SolidColorBrush(Color.FromArgb(40, 56, 189, 248)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(125, 211, 252)),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11,
                    Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The restorer removes every entry stored under the key or the title and awaits
                // the save before rebuilding the sidebar and redrawing this list.
                restoreBtn.Click += new DeletedTweakRestorer { title = title, category = category, matcher = matcher }.Restore_Click;
                // The button goes in the auto column, so its width follows its label and the text
                // column takes the rest of the row.
                Grid.SetColumn(restoreBtn, 1);
                rowGrid.Children.Add(restoreBtn);

                rowBorder.Child = rowGrid;
                listStack.Children.Add(rowBorder);
            }
            tweaksStack.Children.Add(listStack);
        }

        tweaksCard.Child = tweaksStack;
        // The tweaks card follows the tabs card, giving the second section of the page.
        ContentPanel.Children.Add(tweaksCard);

        // The pre-launch section comes last. Its hidden count is the third figure in the page
        // total and summary set at the top.
        ContentPanel.Children.Add(CreatePreLaunchVaultSection());
    }
}
