/*
 * Builds the Debloat page as WPF controls in code, inside one async method that first clears
 * ContentPanel and then awaits the cached list of installed package names. That list is matched
 * against CuratedDebloatApps and StartMenuBloatCatalog to decide which apps and groups show as
 * detected. The three browser cards take their state from IsEdgeDebloated, IsChromeDebloated and
 * IsBraveDebloated. Sections are appended to ContentPanel in a fixed order: header, browser cards,
 * checklist card with its rows, detected apps, then cleaned apps. The buttons only attach handlers
 * that call other members of the window, such as the purge orchestrator, the browser debloat
 * routine, the AppX uninstaller and the cache-dirty-then-navigate pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds the whole Debloat page from scratch on every call. Everything under ContentPanel is
    /// cleared first, so any state held only in these controls, such as checkbox ticks, is lost on
    /// each render.
    /// </summary>
    private async System.Threading.Tasks.Task RenderDebloatTabAsync()
    {
        // This runs before the first await, so the page is blank while the package list loads.
        // Everything below is added with Children.Add, so without this clear each render would
        // stack a second full copy of the page under the previous one.
        ContentPanel.Children.Clear();
        // These three texts live in the shared page frame outside ContentPanel. PageCount is set
        // to an empty string, so any count it held from before is no longer shown, and the counts
        // appear in the header badges instead.
        SectionSummary.Text = "Zero Bloatware · Clean UWP Package Removal · Browser Telemetry Stripper · Pure Gaming Performance";
        PageStatus.Text = "Debloat";
        PageCount.Text = string.Empty;

        // Reads the installed package list through the cache. Passing forceRefresh: false means a stale
        // list can be shown until the cache is marked dirty, which the Rescan button does before
        // it navigates back here.
        var installedPackages = await GetInstalledPackagesCachedAsync(forceRefresh: false);

        // An app counts as detected when any installed package name contains its PackageName as a
        // substring, ignoring case. A short PackageName can therefore match unrelated packages
        // that happen to contain the same text.
        var appsToDebloat = CuratedDebloatApps.Where(a => 
        {
            // Only whether this list is empty matters here. Building it in full costs a pass over
            // installedPackages for every curated app, and the appsCleaned query below repeats the
            // same scan.
            var fullNames = installedPackages.Where(p => p.Contains(a.PackageName, StringComparison.OrdinalIgnoreCase)).ToList();
            return fullNames.Any();
        }).ToList();

        // This is the exact complement of appsToDebloat under the same substring rule. Every
        // curated app therefore lands in exactly one of the two lists, and the two counts always
        // add up to CuratedDebloatApps' size.
        var appsCleaned = CuratedDebloatApps.Where(a => 
        {
            // For example, with PackageName "Foo" and an installed name "abc.FooApp_1.0", Contains
            // finds "Foo" ignoring case. Any() is then true, this predicate returns false, and the
            // app goes only to appsToDebloat.
            var fullNames = installedPackages.Where(p => p.Contains(a.PackageName, StringComparison.OrdinalIgnoreCase)).ToList();
            return !fullNames.Any();
        }).ToList();

        // The header card holds the title, the detected and removed counters, and the page-wide
        // actions. It is added to ContentPanel before any other section, so it always renders
        // first.
        var headerCard = new Border
        {
            Background = (Brush)FindResource("AccentPanelBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 18, 22, 18),
            Margin = new Thickness(0, 0, 0, 16)
        };

        // The header's vertical stack. Its children are drawn top to bottom in the order they are
        // added below: the tag row, the title, the description and the action row.
        var headerStack = new StackPanel();

        // FindResource throws when a key cannot be found in the window's resource lookup.
        // AccentBadgeBrush, AccentBrush and every other key used on this page must therefore
        // resolve, or the render stops partway with ContentPanel already cleared. This horizontal
        // row holds only the tag badge, and its 6-pixel bottom margin is the gap above the title.
        var debloatTag = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        debloatTag.Children.Add(new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock
            {
                Text = "🗑️ MICROSOFT BLOATWARE UNINSTALLER",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush")
            }
        });
        // The tag row is added first, so the badge sits above the title.
        headerStack.Children.Add(debloatTag);
        // The page title is 18-point bold, the largest text in the header, with no margin of its
        // own. The tag row's bottom margin supplies the space above it.
        headerStack.Children.Add(new TextBlock
        {
            Text = "Windows App Debloater & System Purge",
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });
        // The 14-pixel bottom margin separates the description from the action row added after it.
        // TextWrapping lets the long sentence break across lines inside the card's 22-pixel side
        // padding.
        headerStack.Children.Add(new TextBlock
        {
            Text = "Scan and cleanly remove pre-installed Windows UWP apps and telemetry packages in real-time. Uninstallation permanently terminates background polling daemons, reclaims system RAM, and eliminates frame drops during competitive gameplay.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 12,
            Margin = new Thickness(0, 4, 0, 14)
        });

        // Summary counters & Quick Actions
        var actionRow = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 0) };
        
        // Counter badge built from appsToDebloat.Count. It is fixed at render time and only
        // changes when the page is rebuilt.
        actionRow.Children.Add(new Border
        {
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 239, 68, 68)),
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(0, 0, 8, 8),
            Child = new TextBlock { Text = $"📦 {appsToDebloat.Count} Bloatware Apps Detected", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 113, 113)) }
        });
        // Counter badge for curated apps with no matching installed package. This includes apps
        // that were never installed, not just ones that were removed.
        actionRow.Children.Add(new Border
        {
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 16, 185, 129)),
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(0, 0, 12, 8),
            Child = new TextBlock { Text = $"✅ {appsCleaned.Count} Cleaned / Uninstalled", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 211, 153)) }
        });

        // Rescan uses theme brushes, unlike the fixed red and green counter badges beside it. Its
        // 8-pixel right and bottom margins space it from the next item and from a second WrapPanel
        // row when the buttons wrap.
        var scanBtn = new System.Windows.Controls.Button
        {
            Content = "🔄 Rescan Apps",
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The order matters here. The cache must be marked dirty before navigating, because the
        // re-render calls GetInstalledPackagesCachedAsync with force: false and would otherwise
        // show the old list again.
        scanBtn.Click += async (s, e) =>
        {
            MarkInstalledPackagesCacheDirty();
            await NavigateDebloatTabFadeAsync();
        };
        // This is added after the two counters. A WrapPanel moves its later children to a new line
        // first, so on a narrow window the buttons drop below before the counters do.
        actionRow.Children.Add(scanBtn);

        // This is the only header button on the accent brush with black text. That sets it apart
        // from the theme-coloured Rescan button and matches the checklist's Purge Selected button.
        var quickPurgeBtn = new System.Windows.Controls.Button
        {
            Content = "⚡ 1-Click Purge Recommended Bloat",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 8, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // With no arguments the orchestrator purges the recommended set; purgeSelectedBtn passes
        // the ticked checklist groups instead.
        quickPurgeBtn.Click += async (s, e) => await StartBloatPurgeOrchestratorAsync();
        // As the last child of the row, this is the first item to wrap when the width runs out.
        actionRow.Children.Add(quickPurgeBtn);

        // The action row is the last child of the header stack, so it renders under the
        // description.
        headerStack.Children.Add(actionRow);

        // A Border holds exactly one child, so all header content has to live inside headerStack
        // before it is set here.
        headerCard.Child = headerStack;
        ContentPanel.Children.Add(headerCard);


        // ══════════════════════════════════════════════════════════════
        // BROWSER DEBLOAT & TELEMETRY HARDENING CARD
        // ══════════════════════════════════════════════════════════════
        ContentPanel.Children.Add(new TextBlock
        {
            Text = "🌐 Browser Debloat & Telemetry Strippers",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(2, 6, 0, 8)
        });

        // Three equal star-width columns, one for each browser card. The cards' outer margins
        // (0/5, 5/5, 5/0) leave a 10-pixel gutter between neighbours and keep the outer edges
        // flush.
        var browserGrid = new Grid
        {
            Margin = new Thickness(0, 0, 0, 16)
        };
        // With a 960-pixel-wide grid, each column is 320 pixels. After the card margins, the Edge
        // and Brave cards are 315 pixels wide and the Chrome card is 310.
        browserGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        browserGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        browserGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // The debloated state is read once, at render time. It drives the badge, the button label
        // and the colours together, so after toggling, these only update when the page is rebuilt.
        bool edgeActive = IsEdgeDebloated();
        // The theme brushes, padding and corner radius are the same on all three browser cards.
        // Only the margin and the grid column differ between them.
        var edgeCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 5, 0)
        };
        // The card's vertical stack holds, top to bottom, the title row, the description and the
        // action button.
        var edgeStack = new StackPanel();
        // The title row lays out the emoji, the browser name and the state badge side by side. Its
        // 6-pixel bottom margin sits above the description.
        var edgeTitleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        // The FontFamily string is a comma-separated fallback list. WPF tries the emoji font first
        // and then the symbol font for glyphs the first one lacks. Every emoji TextBlock on this
        // page uses the same list.
        edgeTitleRow.Children.Add(new TextBlock { Text = "🌐", FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"), FontSize = 16, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        edgeTitleRow.Children.Add(new TextBlock { Text = "Edge & Copilot", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
        // This is the state badge. When edgeActive is true it shows "✓ PURGED" on a green tint
        // with alpha 25 of 255, about 10% opacity. Otherwise it shows "STOCK" on the theme
        // SidebarBrush.
        edgeTitleRow.Children.Add(new Border
        {
            Background = edgeActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 16, 185, 129)) : (Brush)FindResource("SidebarBrush"),
            BorderBrush = edgeActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 16, 185, 129)) : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Child = new TextBlock { Text = edgeActive ? "✓ PURGED" : "STOCK", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = edgeActive ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 211, 153)) : (Brush)FindResource("MutedBrush") }
        });
        edgeStack.Children.Add(edgeTitleRow);
        // MinHeight = 44 keeps the three description blocks of the cards at least the same height,
        // so the buttons underneath line up when the text wraps differently.
        edgeStack.Children.Add(new TextBlock { Text = "Obliterates Copilot button, AI search bar, sidebar agent, background processes on close, startup prelaunch, shopping scripts, and telemetry.", FontSize = 10.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10), MinHeight = 44 });
        // The button's styling swaps with the state: accent background and black text to debloat,
        // neutral sidebar styling to revert. HorizontalAlignment Left stops it from stretching
        // across the card, which a Button in a vertical StackPanel would otherwise do.
        var edgeBtn = new System.Windows.Controls.Button
        {
            Content = edgeActive ? "↩ Revert to Stock" : "⚡ Debloat Edge",
            Background = edgeActive ? (Brush)FindResource("SidebarBrush") : (Brush)FindResource("AccentBrush"),
            Foreground = edgeActive ? (Brush)FindResource("TextPrimaryBrush") : Brushes.Black,
            BorderBrush = edgeActive ? (Brush)FindResource("CardBorderBrush") : (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 6, 12, 6),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The same handler serves both debloat and revert. The shown code passes only the browser
        // name, and the label switches on edgeActive.
        edgeBtn.Click += async (s, e) => await RunBrowserDebloatAsync("Edge");
        // The button goes last in the stack, under the description block that MinHeight holds at
        // 44 pixels or more.
        edgeStack.Children.Add(edgeBtn);
        edgeCard.Child = edgeStack;
        // Column 0 is also the Grid's default, so this call only makes the Edge card's placement
        // explicit.
        Grid.SetColumn(edgeCard, 0);
        browserGrid.Children.Add(edgeCard);

        // Same card layout as Edge, placed in the middle column, with the state read from
        // IsChromeDebloated at render time.
        bool chromeActive = IsChromeDebloated();
        // This is the middle card. It has 5 pixels of margin on both sides, taking half of each
        // gutter from its two neighbours.
        var chromeCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(5, 0, 5, 0)
        };
        // The Chrome card repeats the Edge structure of title row, description and button, built
        // from its own controls.
        var chromeStack = new StackPanel();
        var chromeTitleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        chromeTitleRow.Children.Add(new TextBlock { Text = "🔴", FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"), FontSize = 16, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        chromeTitleRow.Children.Add(new TextBlock { Text = "Google Chrome", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
        // The badge uses the same green-or-theme logic as Edge, driven by chromeActive.
        chromeTitleRow.Children.Add(new Border
        {
            Background = chromeActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 16, 185, 129)) : (Brush)FindResource("SidebarBrush"),
            BorderBrush = chromeActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 16, 185, 129)) : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Child = new TextBlock { Text = chromeActive ? "✓ PURGED" : "STOCK", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = chromeActive ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 211, 153)) : (Brush)FindResource("MutedBrush") }
        });
        chromeStack.Children.Add(chromeTitleRow);
        chromeStack.Children.Add(new TextBlock { Text = "Disables background networking, GenAI/Gemini background daemons, prediction pre-connects, search suggestions, and background processes on exit.", FontSize = 10.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10), MinHeight = 44 });
        // The button has the same state-driven styling as edgeBtn. Only the label wording names
        // Chrome.
        var chromeBtn = new System.Windows.Controls.Button
        {
            Content = chromeActive ? "↩ Revert to Stock" : "⚡ Debloat Chrome",
            Background = chromeActive ? (Brush)FindResource("SidebarBrush") : (Brush)FindResource("AccentBrush"),
            Foreground = chromeActive ? (Brush)FindResource("TextPrimaryBrush") : Brushes.Black,
            BorderBrush = chromeActive ? (Brush)FindResource("CardBorderBrush") : (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 6, 12, 6),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The browser key "Chrome" is passed as a literal. It must match whatever
        // RunBrowserDebloatAsync expects.
        chromeBtn.Click += async (s, e) => await RunBrowserDebloatAsync("Chrome");
        chromeStack.Children.Add(chromeBtn);
        chromeCard.Child = chromeStack;
        // Grid.SetColumn is an attached property that the parent Grid reads. Without it this card
        // would default to column 0 and draw over the Edge card.
        Grid.SetColumn(chromeCard, 1);
        browserGrid.Children.Add(chromeCard);

        // Same card layout, placed in the right-hand column, with the state read from
        // IsBraveDebloated at render time.
        bool braveActive = IsBraveDebloated();
        // This is the right-hand card. Having no right margin keeps it flush with the grid's right
        // edge.
        var braveCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(5, 0, 0, 0)
        };
        // The Brave card follows the same stack layout, with its own emoji, name and badge.
        var braveStack = new StackPanel();
        var braveTitleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        braveTitleRow.Children.Add(new TextBlock { Text = "🦁", FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"), FontSize = 16, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        braveTitleRow.Children.Add(new TextBlock { Text = "Brave Browser", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
        braveTitleRow.Children.Add(new Border
        {
            Background = braveActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 16, 185, 129)) : (Brush)FindResource("SidebarBrush"),
            BorderBrush = braveActive ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 16, 185, 129)) : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Child = new TextBlock { Text = braveActive ? "✓ PURGED" : "STOCK", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = braveActive ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 211, 153)) : (Brush)FindResource("MutedBrush") }
        });
        braveStack.Children.Add(braveTitleRow);
        braveStack.Children.Add(new TextBlock { Text = "Disables background extension daemons, crash/telemetry pings, Brave Web3 Wallet background services, and Brave Rewards ad daemons.", FontSize = 10.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10), MinHeight = 44 });
        // The button has the same state-driven styling as the other two, labelled for Brave.
        var braveBtn = new System.Windows.Controls.Button
        {
            Content = braveActive ? "↩ Revert to Stock" : "⚡ Debloat Brave",
            Background = braveActive ? (Brush)FindResource("SidebarBrush") : (Brush)FindResource("AccentBrush"),
            Foreground = braveActive ? (Brush)FindResource("TextPrimaryBrush") : Brushes.Black,
            BorderBrush = braveActive ? (Brush)FindResource("CardBorderBrush") : (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 6, 12, 6),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The browser key "Brave" is passed as a literal. It must match whatever
        // RunBrowserDebloatAsync expects.
        braveBtn.Click += async (s, e) => await RunBrowserDebloatAsync("Brave");
        braveStack.Children.Add(braveBtn);
        braveCard.Child = braveStack;
        // Column 2 is the rightmost of the three columns defined on browserGrid.
        Grid.SetColumn(braveCard, 2);
        browserGrid.Children.Add(braveCard);

        // The grid is added after the header card and the section heading, so the browser cards
        // are second on the page.
        ContentPanel.Children.Add(browserGrid);


        // ══════════════════════════════════════════════════════════════
        // START MENU BLOATWARE CHECKLIST CARD
        // ══════════════════════════════════════════════════════════════
        ContentPanel.Children.Add(new TextBlock
        {
            Text = "📋 Start Menu Bloatware Checklist (Multi-Select Purge)",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(2, 6, 0, 8)
        });

        // The checklist card only holds the intro text and the control buttons. The item rows are
        // added straight to ContentPanel after it rather than inside the card.
        var checklistCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 10)
        };

        // This stack holds the intro text above the control buttons.
        var checklistStack = new StackPanel();
        checklistStack.Children.Add(new TextBlock
        {
            Text = "Select Start Menu bloatware categories below. 1-Click Purge executes clean PowerShell AppX removal asynchronously off the UI thread without freezing.",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10)
        });

        // The WrapPanel lets the three buttons drop to a second line on narrow widths rather than
        // being clipped.
        var checklistControlPanel = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // Select All and Deselect All share the neutral sidebar style. Their Click handlers are
        // attached after the row loop, once checklistItemControls has been filled.
        var selectAllBtn = new System.Windows.Controls.Button
        {
            Content = "Select All",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(12, 5, 12, 5),
            Margin = new Thickness(0, 0, 8, 4),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Its 12-pixel right margin is wider than Select All's 8 pixels, which separates the two
        // selection buttons from the purge button.
        var deselectAllBtn = new System.Windows.Controls.Button
        {
            Content = "Deselect All",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(12, 5, 12, 5),
            Margin = new Thickness(0, 0, 12, 4),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // This is styled like the header's purge button, on the accent brush. Its handler is also
        // attached after the row loop.
        var purgeSelectedBtn = new System.Windows.Controls.Button
        {
            Content = "⚡ Purge Selected Bloat",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(14, 5, 14, 5),
            Margin = new Thickness(0, 0, 0, 4),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        checklistControlPanel.Children.Add(selectAllBtn);
        checklistControlPanel.Children.Add(deselectAllBtn);
        checklistControlPanel.Children.Add(purgeSelectedBtn);
        checklistStack.Children.Add(checklistControlPanel);
        checklistCard.Child = checklistStack;
        // The checklist card is added before any row, so the rows that follow in ContentPanel
        // appear directly under it.
        ContentPanel.Children.Add(checklistCard);

        // Each entry pairs a catalog item with its checkbox and its detected state at render time.
        // This list is what Select All and Deselect All iterate over.
        var checklistItemControls = new List<(StartMenuDebloatItem, System.Windows.Controls.CheckBox, bool)>();

        // There is one row per catalog entry, in catalog order. Rows are built whether or not the
        // group is detected. isPresent only changes the colours, the texts and the initial tick.
        foreach (var item in StartMenuBloatCatalog)
        {
            // A group counts as present when any of its patterns occurs, ignoring case, inside any
            // installed package name. Null entries are skipped here, unlike the curated-app
            // queries above, which call Contains on every entry.
            bool isPresent = item.PackagePatterns.Any(p => installedPackages.Any(ip => ip != null && ip.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0));

            // Row cards use a 10-pixel corner radius and a 6-pixel bottom margin, which are
            // tighter than the section cards above.
            var itemCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 6)
            };

            var itemGrid = new Grid();
            // The columns are checkbox, icon, then text (which takes the remaining width), then
            // the status badge. The indices used in SetColumn below must stay in this order.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Boxes start ticked only for groups that were detected. Groups that are already clean
            // start unticked.
            var checkbox = new System.Windows.Controls.CheckBox
            {
                IsChecked = isPresent,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            Grid.SetColumn(checkbox, 0);
            // The checkbox goes in column 0, the leftmost Auto column.
            itemGrid.Children.Add(checkbox);

            // The icon border is a red tint when the group is detected and green when it is not.
            // The fill's alpha of 30 out of 255 is about 12% opacity. The border uses alpha 120
            // when detected or 80 when clean, so the outline stays visible.
            var iconBorder = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(8),
                Background = isPresent 
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 239, 68, 68))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 16, 185, 129)),
                BorderBrush = isPresent
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 239, 68, 68))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 16, 185, 129)),
                BorderThickness = new Thickness(1),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
                Child = new TextBlock
                {
                    Text = item.Icon,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"),
                    FontSize = 17,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            };
            Grid.SetColumn(iconBorder, 1);
            itemGrid.Children.Add(iconBorder);

            // The right margin of 10 keeps wrapped description text clear of the status badge in
            // column 3.
            var textStack = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            // This row holds the display name and the impact tag side by side.
            var titleTags = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 2) };
            var titleText = new TextBlock
            {
                Text = item.DisplayName,
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            titleTags.Children.Add(titleText);

            // The impact text comes from the catalog entry. It is styled red only while the group
            // is detected, and muted otherwise.
            var impactTag = new Border
            {
                Background = isPresent
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 239, 68, 68))
                    : (Brush)FindResource("SidebarBrush"),
                BorderBrush = isPresent
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 239, 68, 68))
                    : (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = item.Impact,
                    FontSize = 8.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = isPresent ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 113, 113)) : (Brush)FindResource("MutedBrush")
                }
            };
            titleTags.Children.Add(impactTag);
            textStack.Children.Add(titleTags);

            // The description wraps within the star column, so a long text makes the row taller
            // instead of pushing the badge out.
            textStack.Children.Add(new TextBlock
            {
                Text = item.Description,
                FontSize = 11,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                TextWrapping = TextWrapping.Wrap
            });

            Grid.SetColumn(textStack, 2);
            itemGrid.Children.Add(textStack);

            // The status badge reflects isPresent in its text and colour. It is the same
            // render-time snapshot that set the initial tick, so it does not change when the user
            // ticks or unticks the row.
            var statusBadge = new Border
            {
                Background = isPresent
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 239, 68, 68))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 16, 185, 129)),
                BorderBrush = isPresent
                    ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68))
                    : new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = isPresent ? "📦 Detected" : "✅ Cleaned / Not Installed",
                    FontSize = 9.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = isPresent
                        ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 113, 113))
                        : new SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 211, 153))
                }
            };
            Grid.SetColumn(statusBadge, 3);
            itemGrid.Children.Add(statusBadge);

            itemCard.Child = itemGrid;
            // Each row card goes straight into ContentPanel, after the checklist card and the rows
            // added before it.
            ContentPanel.Children.Add(itemCard);

            // Registers the row only after its controls are built, so the bulk select handlers see
            // every catalog row.
            checklistItemControls.Add((item, checkbox, isPresent));
        }

        // Select All also ticks rows whose packages are not installed. Nothing stops a ticked row
        // from pointing at a group that is absent.
        selectAllBtn.Click += (s, e) => { foreach (var (_, cb, _) in checklistItemControls) cb.IsChecked = true; };
        // After Deselect All, the purge handler below passes an empty sequence, which is a
        // different call from quickPurgeBtn's argument-less one. That handler's Where and
        // SelectMany are deferred, so the ticks are read when the orchestrator enumerates the
        // sequence. A pattern shared by two ticked groups is passed twice.
        deselectAllBtn.Click += (s, e) => { foreach (var (_, cb, _) in checklistItemControls) cb.IsChecked = false; };
        // Only the package patterns of the ticked rows are passed on to the purge.
        purgeSelectedBtn.Click += async (s, e) => await StartBloatPurgeOrchestratorAsync(checklistItemControls.Where(c => c.Item2.IsChecked == true).SelectMany(c => c.Item1.PackagePatterns));


        // The whole "installed" section, including its heading, is skipped when nothing was
        // detected. No empty header is ever shown.
        if (appsToDebloat.Count > 0)
        {
            // The heading shows the same number as the header's detected badge, since both read
            // appsToDebloat.Count.
            ContentPanel.Children.Add(new TextBlock
            {
                Text = $"📦 Installed Bloatware Packages ({appsToDebloat.Count})",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(2, 6, 0, 8)
            });

            // Builds one card per detected curated app. Each card's button captures that loop's
            // own app, because a foreach variable is scoped per iteration.
            foreach (var app in appsToDebloat)
            {
                // Detected-app cards use theme brushes and more padding than the checklist rows.
                var card = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(18, 14, 18, 14),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // The three columns are the icon, the text that takes the remaining width, and the
                // Uninstall button sized to its content. The button therefore stays at the right
                // edge however long the text is.
                var cardGrid = new Grid();
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // ── Icon ──
                var iconBlock = new Border
                {
                    Width = 42,
                    Height = 42,
                    CornerRadius = new CornerRadius(10),
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 239, 68, 68)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
                    BorderThickness = new Thickness(1),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 14, 0),
                    Child = new TextBlock
                    {
                        Text = app.Icon,
                        FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"),
                        FontSize = 20,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    }
                };
                Grid.SetColumn(iconBlock, 0);
                cardGrid.Children.Add(iconBlock);

                // ── Text ──
                var textStack = new StackPanel
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 12, 0)
                };
                // The name row holds, left to right, the display name, the impact badge and, for
                // recommended apps, the RECOMMENDED tag.
                var nameRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };
                nameRow.Children.Add(new TextBlock
                {
                    Text = app.DisplayName,
                    FontSize = 13.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });
                // Unlike in the checklist rows, this impact badge is always red, because every
                // card in this section is a detected app.
                nameRow.Children.Add(new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 239, 68, 68)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 239, 68, 68)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = new TextBlock { Text = app.Impact, FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 113, 113)) }
                });

                // The RECOMMENDED tag is purely visual here. Which apps the 1-click purge removes
                // is decided elsewhere.
                if (app.IsRecommended)
                {
                    nameRow.Children.Add(new Border
                    {
                        Background = (Brush)FindResource("AccentBadgeBrush"),
                        BorderBrush = (Brush)FindResource("AccentBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(6, 1, 6, 1),
                        Margin = new Thickness(6, 0, 0, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Child = new TextBlock { Text = "RECOMMENDED", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                    });
                }

                textStack.Children.Add(nameRow);
                // The description wraps within column 1, so long text grows the card downward.
                textStack.Children.Add(new TextBlock
                {
                    Text = app.Description,
                    FontSize = 11.5,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    TextWrapping = TextWrapping.Wrap
                });

                Grid.SetColumn(textStack, 1);
                cardGrid.Children.Add(textStack);

                // ── Uninstall button ──
                var btn = new System.Windows.Controls.Button
                {
                    Content = "🗑️ Uninstall",
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 239, 68, 68)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(252, 165, 165)),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11.5,
                    Padding = new Thickness(14, 8, 14, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                // This implicit Border style is scoped to the button's own resources. It rounds
                // the border inside the button template without affecting any other Border on the
                // page.
                btn.Resources.Add(typeof(Border), new Style(typeof(Border))
                {
                    Setters = { new Setter(Border.CornerRadiusProperty, new CornerRadius(7)) }
                });

                // The removal only runs when the user clicks Yes. Closing the dialog or clicking
                // No does nothing.
                btn.Click += async (s, e) =>
                {
                    // MessageBox.Show is modal and returns the button the user chose, so nothing
                    // after it runs until the dialog closes. The message names both the display
                    // name and the PackageName match key.
                    var confirm = System.Windows.MessageBox.Show(
                        $"Forcefully remove '{app.DisplayName}'?\n\nThis will cleanly uninstall the Windows AppX package {app.PackageName} from all user accounts instantly in the background without freezing your graphics interface.",
                        "Debloat App",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (confirm == MessageBoxResult.Yes)
                    {
                        // PackageName is passed as the match key, which is the same text used for
                        // detection above, not the full installed package name.
                        await UninstallAppxPackageAsync(app.PackageName, app.DisplayName);
                    }
                };
                // The button sits in the Auto column at the right of the card.
                Grid.SetColumn(btn, 2);
                cardGrid.Children.Add(btn);

                card.Child = cardGrid;
                // Cards follow the order of CuratedDebloatApps, since Where keeps the source
                // order.
                ContentPanel.Children.Add(card);
            }
        }


        // ── CLEANED & REMOVED PACKAGES ────────────────────────────────
        if (appsCleaned.Count > 0)
        {
            // A larger top margin of 14 than the other headings separates this section from the
            // detected-app cards above it.
            ContentPanel.Children.Add(new TextBlock
            {
                Text = $"✅ Cleaned & Removed Packages ({appsCleaned.Count})",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(2, 14, 0, 8)
            });

            // These cards appear in CuratedDebloatApps order. They have no button, so a cleaned
            // app cannot be acted on from this page.
            foreach (var app in appsCleaned)
            {
                // This card uses a fixed dark colour instead of a theme resource, so it will not
                // follow theme brush changes.
                var card = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(8, 11, 18)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 28, 42)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(16, 10, 16, 10),
                    Margin = new Thickness(0, 0, 0, 6)
                };

                // This uses the same three-column layout as the detected cards, with the badge in
                // place of the button.
                var cardGrid = new Grid();
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // ── Icon ──
                var iconText = new TextBlock
                {
                    Text = app.Icon,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"),
                    FontSize = 18,
                    Opacity = 0.65,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 12, 0)
                };
                // The icon is a bare TextBlock at 0.65 opacity, without the tinted border the
                // detected cards use, so it reads dimmed.
                Grid.SetColumn(iconText, 0);
                cardGrid.Children.Add(iconText);

                // ── Text ──
                var textStack = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
                // The name uses the secondary brush rather than the primary one, so cleaned apps
                // read quieter than detected ones.
                textStack.Children.Add(new TextBlock
                {
                    Text = app.DisplayName,
                    FontSize = 12.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = (Brush)FindResource("TextSecondaryBrush")
                });
                // This status line is the same fixed text for every cleaned app. It is not derived
                // from any check beyond the substring match that placed the app here.
                textStack.Children.Add(new TextBlock
                {
                    Text = "Clean / Not Installed · Zero background processes, zero telemetry reporting.",
                    FontSize = 10,
                    Foreground = (Brush)FindResource("MutedBrush")
                });

                Grid.SetColumn(textStack, 1);
                cardGrid.Children.Add(textStack);

                // ── Clean badge ──
                var badge = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 16, 185, 129)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 16, 185, 129)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(8, 3, 8, 3),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "✓ Clean / Removed",
                        FontSize = 9.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129))
                    }
                };
                // The badge sits in the right-hand Auto column, where detected cards have their
                // Uninstall button.
                Grid.SetColumn(badge, 2);
                cardGrid.Children.Add(badge);

                card.Child = cardGrid;
                // These are the last controls added. The method returns after this loop, and
                // nothing else is appended to ContentPanel.
                ContentPanel.Children.Add(card);
            }
        }
    }
}
