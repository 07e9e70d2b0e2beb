/*
 * Builds the App Optimizer page inside the main window from code, with no markup. It clears the
 * shared content panel, then builds a hero card with apply-all and restore-all buttons, a
 * ghost-process section whose controls are stored in fields, and one bordered group per entry in
 * appGroups holding a card and toggle switch for each matched tweak. Each tweak's status is
 * awaited before its card is built, and the finished tree is added to the panel only at the end,
 * so the page stays empty until every check has returned. The per-card toggles and both batch
 * buttons share the allToggles list, and after each action they recount the checked switches to
 * refresh the page counter and the hero text. The ghost scan is started without being awaited, so
 * it runs beside the tweak status checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Management;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using QRCoder;
using System.Windows.Media.Animation;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Clears the panel, builds every section in order, awaits one status check per distinct
    /// matched tweak, and only then attaches the finished tree. Because the handlers are lambdas
    /// over locals such as allToggles and activeStatsText, each render gets its own set, and
    /// controls from an earlier render are no longer in the panel once it is cleared.
    /// </summary>
    private async Task RenderAppOptimizerAsync()
    {
        // Clearing comes first, and the new tree is added only at the very end, after the awaited
        // status checks, so the panel is blank while those checks run.
        ContentPanel.Children.Clear();
        SectionSummary.Text = "App Optimizer · Cyber Obsidian Engine";
        PageStatus.Text = "App Optimizer";
        // The counter stays empty until UpdateCounters runs after the group loop, because no card
        // count is known before then.
        PageCount.Text = string.Empty;

        // Every section is stacked in this single container, which is added to ContentPanel in one
        // step at the end of the method.
        var mainContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 32) };

        // ══════════════════════════════════════════════════════════
        // GLOBAL APP OPTIMIZER HERO & QUICK ACTIONS
        // ══════════════════════════════════════════════════════════
        var heroBorder = new Border
        {
            Background = new LinearGradientBrush(Color.FromRgb(16, 16, 20), Color.FromRgb(8, 8, 10), new Point(0, 0), new Point(1, 1)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 30, 36)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(24, 20, 24, 20),
            Margin = new Thickness(0, 0, 0, 20)
        };

        // The hero uses two columns: the first takes the remaining width for the text, and the
        // second is sized to the stats line and buttons.
        var heroGrid = new Grid();
        heroGrid.ColumnDefinitions.Add(new ColumnDefinition());
        // Children with no Grid.SetColumn call stay in column 0. That is why only rightStack is
        // moved, at the lines below.
        heroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var leftStack = new StackPanel();
        // An alpha of 35 out of 255 on the same purple as the border gives the pill a faint tinted
        // fill with a solid outline.
        var badge = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(35, 168, 85, 247)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10, 3, 10, 3),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 0, 10),
            Child = new TextBlock
            {
                Text = "⚡ ESPORTS APP & LATENCY OPTIMIZER",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(192, 132, 252))
            }
        };
        leftStack.Children.Add(badge);

        leftStack.Children.Add(new TextBlock
        {
            Text = "Application Latency & Compositor Engine",
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 0, 0, 6)
        });

        leftStack.Children.Add(new TextBlock
        {
            Text = "Eliminate GPU decode queue starvation, disable background overlay hooks, and enforce instantaneous window cut transitions across Discord, Spotify, Steam, Edge, and Chrome.",
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 18,
            MaxWidth = 600
        });

        // The stats line and the action buttons sit vertically centred in the auto-width column on
        // the right.
        var rightStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Orientation = Orientation.Vertical };
        Grid.SetColumn(rightStack, 1);

        // Placeholder text only; the initial render replaces it once every status has been read,
        // and each toggle, apply-all or restore-all updates it.
        var activeStatsText = new TextBlock
        {
            Text = "Scanning states...",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 0, 10)
        };
        rightStack.Children.Add(activeStatsText);

        var actionsStack = new StackPanel { Orientation = Orientation.Horizontal };
        // No click handler is attached here. It is added after the group loop, so the handler's
        // loop always sees the full allToggles list.
        var applyAllBtn = new Button
        {
            Content = "⚡ Apply All App Tweaks",
            Background = new SolidColorBrush(Color.FromRgb(168, 85, 247)),
            Foreground = Brushes.White,
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Padding = new Thickness(14, 8, 14, 8),
            Cursor = System.Windows.Input.Cursors.Hand,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // Like applyAllBtn, this button gets its handler only after every card exists.
        var revertAllBtn = new Button
        {
            Content = "↩ Restore All Defaults",
            Background = new SolidColorBrush(Color.FromRgb(24, 24, 30)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(45, 45, 55)),
            BorderThickness = new Thickness(1),
            Foreground = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 8, 14, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        actionsStack.Children.Add(applyAllBtn);
        actionsStack.Children.Add(revertAllBtn);
        rightStack.Children.Add(actionsStack);

        heroGrid.Children.Add(leftStack);
        heroGrid.Children.Add(rightStack);
        heroBorder.Child = heroGrid;
        mainContainer.Children.Add(heroBorder);

        // ══════════════════════════════════════════════════════════
        // GHOST WATCHDOG & ANTI BOOT LAGGER SECTION
        // ══════════════════════════════════════════════════════════
        var ghostBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(16, 16, 20)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 30, 36)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, 18, 20, 20),
            Margin = new Thickness(0, 0, 0, 20)
        };

        var ghostStack = new StackPanel();
        // Same two-column layout as the hero: description on the left, summary and buttons sized
        // to content on the right.
        var ghostHeader = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        ghostHeader.ColumnDefinitions.Add(new ColumnDefinition());
        ghostHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var ghostLeft = new StackPanel();
        var ghostBadge = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        // Alpha 30 on the rose color gives a tinted pill behind the solid-colored border and text.
        var ghostBadgeCard = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(30, 244, 63, 94)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(244, 63, 94)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock
            {
                Text = "👻 GHOST WATCHDOG & BOOT ELIMINATOR",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(251, 113, 133))
            }
        };
        ghostBadge.Children.Add(ghostBadgeCard);

        // This second pill sits beside the first in the horizontal ghostBadge stack. Its text is a
        // fixed label, not a measured value.
        var ghostBadge2 = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(20, 56, 189, 248)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(80, 56, 189, 248)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 8, 2),
            Child = new TextBlock
            {
                Text = "0% IDLE SCAN OVERHEAD",
                FontSize = 9.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248))
            }
        };
        ghostBadge.Children.Add(ghostBadge2);
        ghostLeft.Children.Add(ghostBadge);

        ghostLeft.Children.Add(new TextBlock
        {
            Text = "Ghost Background Process & Service Killer",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White,
            Margin = new Thickness(0, 0, 0, 4)
        });

        ghostLeft.Children.Add(new TextBlock
        {
            Text = "Many apps (AnyDesk, TeamViewer, Epic Games, Razer, Logitech, Discord, Spotify) leave persistent background services running on boot even when disabled in Task Manager. Freeze them to Demand-Only so they never boot on startup, but still open when launched.",
            FontSize = 11.5,
            Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 16,
            MaxWidth = 640
        });

        // Right-aligned and centred so the summary text and buttons line up against the card's
        // right edge.
        var ghostRightStack = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(ghostRightStack, 1);

        // This control is stored in a field rather than a local, so it outlives this method. Each
        // render replaces it with a new TextBlock.
        ghostStatusSummaryText = new TextBlock
        {
            Text = "Ready to scan",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 0, 8)
        };
        ghostRightStack.Children.Add(ghostStatusSummaryText);

        var ghostActionsStack = new StackPanel { Orientation = Orientation.Horizontal };
        // Also stored in a field. Each render assigns a new button, so the field always refers to
        // the one currently on the page.
        scanGhostBtn = new Button
        {
            Content = "🔍 Scan for Ghost Apps",
            Background = new SolidColorBrush(Color.FromRgb(24, 24, 30)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
            BorderThickness = new Thickness(1),
            Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 7, 12, 7),
            Cursor = System.Windows.Input.Cursors.Hand,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // The handler awaits the same scan that the render starts at the end of this section, so a
        // manual click runs a fresh scan.
        scanGhostBtn.Click += async (s, e) =>
        {
            await ScanGhostAppsUiAsync();
        };

        // The button starts disabled, and nothing in this method enables it.
        freezeAllGhostBtn = new Button
        {
            Content = "⚡ Freeze All Detected",
            Background = new SolidColorBrush(Color.FromRgb(225, 29, 72)),
            Foreground = Brushes.White,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(12, 7, 12, 7),
            Cursor = System.Windows.Input.Cursors.Hand,
            IsEnabled = false
        };
        // The handler is a method on a new TweaksPageScope object that carries this window and the
        // button created just above. It keeps that button even after a later render reassigns the
        // freezeAllGhostBtn field.
        freezeAllGhostBtn.Click += new TweaksPageScope { owner = this, freezeAllGhostBtn = freezeAllGhostBtn }.FreezeAllGhostBtn_Click;

        ghostActionsStack.Children.Add(scanGhostBtn);
        ghostActionsStack.Children.Add(freezeAllGhostBtn);
        ghostRightStack.Children.Add(ghostActionsStack);

        ghostHeader.Children.Add(ghostLeft);
        ghostHeader.Children.Add(ghostRightStack);
        ghostStack.Children.Add(ghostHeader);

        // The field is assigned before the scan below starts, so the scan has a container already
        // in the visual tree once the page is attached.
        ghostCardsStack = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
        ghostStack.Children.Add(ghostCardsStack);

        ghostBorder.Child = ghostStack;
        mainContainer.Children.Add(ghostBorder);
        // The returned task is discarded, so the render continues without waiting. The scan runs
        // on the UI thread up to its first incomplete await, and the rest of it interleaves with
        // the status checks in the group loop.
        _ = ScanGhostAppsUiAsync();

        // ══════════════════════════════════════════════════════════
        // ACTIVE APPS TWEAKS MATRIX
        // ══════════════════════════════════════════════════════════
        var appGroups = new (string Title, string Subtitle, string Icon, Color Accent, string Tag, string[] TweakTitles)[]
        {
            ("Esports Input & Key Lock Optimizer", "Scancode keyboard locks, accessibility popups & tray decluttering for tournament play", "⌨\uFE0F", Color.FromRgb(168, 85, 247), "INPUT & KEY LOCK", new[] {
                "Disable Caps Lock Key (Esports WASD Lock)",
                "Disable Sticky Keys & 5x Shift Popups",
                "Disable Toggle Keys Beep Shortcuts",
                "Disable Filter Keys 8x Right Shift Prompt"
            }),
            ("System Background & Browser Optimizer", "Background worker tasks, indexing spikes & zero-latency window animations", "⚡", Color.FromRgb(56, 189, 248), "BACKGROUND & BROWSER", new[] {
                "Disable Search Indexer Background Spikes",
                "Disable Edge Background Mode & Startup Boost",
                "Disable Google Chrome Background Mode"
            }),
            ("Discord Optimizer", "DirectX overlay hooks & Electron GPU resource management", "💬", Color.FromRgb(168, 85, 247), "VOIP & OVERLAY", new[] {
                "Disable Discord In-Game Overlay",
                "Disable Discord Hardware Acceleration"
            }),
            ("Spotify Optimizer", "Chromium Embedded Framework rendering & background autostart", "🎵", Color.FromRgb(56, 189, 248), "CEF STREAMING", new[] {
                "Disable Spotify Hardware Acceleration",
                "Disable Spotify Background Startup and Web Helper"
            }),
            ("Browser & Desktop Window Animations", "Zero-animation frame policies, snap delays & Win32 cut transitions", "🪟", Color.FromRgb(168, 85, 247), "DWM & CHROMIUM", new[] {
                "Disable Chromium Window & Tab Animations (Chrome)",
                "Disable Chromium Window & Tab Animations (Edge)",
                "Strip Win32 User Preferences Animation Mask",
                "Disable DWM Window Shake & Aero Snap Delay"
            }),
            ("Steam Client", "Client smooth scroll pacing & embedded browser resource allocation", "🎮", Color.FromRgb(56, 189, 248), "VALVE CLIENT", new[] {
                "Disable Steam Web View Smooth Scrolling"
            }),
            ("Extras & Utility Optimizer", "Shift prompt disabling, Discord volume lock & 0-delay window snapping", "✨", Color.FromRgb(245, 158, 11), "EXTRAS", new[] {
                "Disable Filter Keys 8x Right Shift Prompt",
                "Instant Window Minimize/Maximize (0-Delay Snappy Windows)",
                "Disable Windows Audio Ducking (Discord Volume Lock)"
            })
        };

        // One entry per rendered card; a tweak listed in two groups gets its card in the first
        // only, so the counter and apply-all / restore-all see each tweak once.
        var allToggles = new List<(Tweak Tweak, CheckBox Toggle, TextBlock Status, Border StatusBadge, Color Color)>();

        // Shows checked / total switches in the page counter; the hero text is set by each action.
        void UpdateCounters() => PageCount.Text = $"{allToggles.Count(x => x.Toggle.IsChecked == true)} / {allToggles.Count}";

        // Each tuple supplies the group's header text, icon, accent color, tag label and tweak
        // titles in display order. Titles are matched to tweaks by exact string equality, so a
        // title with no matching tweak simply gets no card.
        foreach (var group in appGroups)
        {
            // One bordered card per group. It is appended to mainContainer after all of its tweak
            // cards have been built.
            var groupBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(16, 16, 20)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(30, 30, 36)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(20, 16, 20, 16),
                Margin = new Thickness(0, 0, 0, 16)
            };

            var groupPanel = new StackPanel();

            // Core Header
            var coreHeader = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            // As in the other headers, column 0 holds the icon and titles, and column 1, sized to
            // content, holds the tag badge.
            coreHeader.ColumnDefinitions.Add(new ColumnDefinition());
            coreHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var coreLeft = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Fill and border reuse the group's accent RGB with alphas 30 and 100. For a purple
            // accent (168, 85, 247) this gives a faint purple square with a stronger purple edge.
            var iconContainer = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromArgb(30, group.Accent.R, group.Accent.G, group.Accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, group.Accent.R, group.Accent.G, group.Accent.B)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 12, 0),
                Child = new TextBlock
                {
                    Text = group.Icon,
                    FontSize = 18,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            coreLeft.Children.Add(iconContainer);

            var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            titleStack.Children.Add(new TextBlock
            {
                Text = group.Title,
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            });
            titleStack.Children.Add(new TextBlock
            {
                Text = group.Subtitle,
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                Margin = new Thickness(0, 2, 0, 0)
            });
            coreLeft.Children.Add(titleStack);

            // The tag pill uses the accent at alpha 25 for its fill and 80 for its border, with
            // the full accent color for the text.
            var tagBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(25, group.Accent.R, group.Accent.G, group.Accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, group.Accent.R, group.Accent.G, group.Accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = group.Tag,
                    FontSize = 9.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(group.Accent)
                }
            };
            Grid.SetColumn(tagBadge, 1);

            coreHeader.Children.Add(coreLeft);
            coreHeader.Children.Add(tagBadge);
            groupPanel.Children.Add(coreHeader);

            // Map tweaks
            foreach (var tweakTitle in group.TweakTitles)
            {
                // FirstOrDefault returns the first tweak with this exact title, or null when none
                // matches. A group whose titles all miss still renders, with only its header.
                var targetTweak = tweakManager.Tweaks.FirstOrDefault(x => x.Title == tweakTitle);
                // The Any check compares against tweaks already stored in allToggles. Because the
                // Filter Keys title appears in both the first and the last group, the Extras group
                // shows one card fewer than it lists.
                if (targetTweak != null && !allToggles.Any(x => x.Tweak == targetTweak))
                {
                    // Statuses are checked one at a time in list order. The total render time is
                    // the sum of all the checks, not the longest one.
                    var tweakStatus = await tweakManager.CheckStatus(targetTweak);
                    // Only TweakStatus.Enabled counts as on. Every other status starts the switch
                    // off and the badge in its off style.
                    bool isEnabled = tweakStatus.Status == TweakStatus.Enabled;

                    var tweakCard = new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(10, 10, 14)),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(26, 26, 32)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(16, 12, 16, 12),
                        Margin = new Thickness(0, 0, 0, 8)
                    };
                    // The hover border uses the group accent, and the leave handler restores the
                    // same RGB the card was created with, so repeated hovers leave no trace.
                    tweakCard.MouseEnter += (s, e) => ((Border)s).BorderBrush = new SolidColorBrush(group.Accent);
                    tweakCard.MouseLeave += (s, e) => ((Border)s).BorderBrush = new SolidColorBrush(Color.FromRgb(26, 26, 32));

                    var tweakLayout = new Grid();
                    tweakLayout.ColumnDefinitions.Add(new ColumnDefinition());
                    tweakLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var tweakInfoStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                    var tweakTitleHeader = new StackPanel { Orientation = Orientation.Horizontal };
                    tweakTitleHeader.Children.Add(new TextBlock
                    {
                        Text = targetTweak.Title,
                        FontSize = 13.5,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = Brushes.White
                    });
                    // The amber badge appears only for tweaks flagged as needing a restart.
                    // Nothing in this page triggers a restart.
                    if (targetTweak.RequiresRestart)
                    {
                        var restartBadge = new Border
                        {
                            Background = new SolidColorBrush(Color.FromArgb(35, 245, 158, 11)),
                            BorderBrush = new SolidColorBrush(Color.FromArgb(160, 245, 158, 11)),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(4),
                            Padding = new Thickness(6, 1.5, 6, 1.5),
                            Margin = new Thickness(8, 0, 0, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            Child = new TextBlock
                            {
                                Text = "🔄 RESTART REQUIRED",
                                FontSize = 9,
                                FontWeight = FontWeights.Bold,
                                Foreground = new SolidColorBrush(Color.FromRgb(252, 211, 77))
                            }
                        };
                        tweakTitleHeader.Children.Add(restartBadge);
                    }
                    tweakInfoStack.Children.Add(tweakTitleHeader);

                    tweakInfoStack.Children.Add(new TextBlock
                    {
                        Text = targetTweak.Description,
                        FontSize = 11,
                        Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 3, 16, 0)
                    });

                    // This line is identical on every card and does not depend on the tweak's
                    // status.
                    tweakInfoStack.Children.Add(new TextBlock
                    {
                        Text = "⚡ Kernel Latency & Frame Pacing Certified",
                        FontSize = 9.5,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                        Margin = new Thickness(0, 4, 0, 0)
                    });

                    tweakLayout.Children.Add(tweakInfoStack);

                    var tweakRightStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                    Grid.SetColumn(tweakRightStack, 1);

                    // Border and fill are left unset here, because UpdateTweakStatusBadge styles
                    // the badge from the accent and the current state.
                    var statusBadge = new Border
                    {
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(7, 3, 7, 3),
                        Margin = new Thickness(0, 0, 12, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    var statusText = new TextBlock { FontSize = 9.5, FontWeight = FontWeights.Bold };
                    statusBadge.Child = statusText;
                    // The same badge and text pair is passed again after each toggle and batch
                    // action, so the badge always follows the switch's final checked state.
                    UpdateTweakStatusBadge(statusBadge, statusText, group.Accent, isEnabled);

                    // The look comes from the ObsidianToggleSwitch resource. FindResource throws
                    // when that key cannot be found from this window, so the resource must be
                    // defined for the page to render.
                    var toggleSwitch = new CheckBox
                    {
                        Style = (Style)FindResource("ObsidianToggleSwitch"),
                        IsChecked = isEnabled,
                        Cursor = System.Windows.Input.Cursors.Hand
                    };

                    // WPF flips IsChecked before raising Click, so inside this handler IsChecked
                    // already holds the state the user asked for.
                    toggleSwitch.Click += async (s, e) =>
                    {
                        bool requestedState = toggleSwitch.IsChecked == true;
                        SetBusy(true, requestedState ? AppOptimizerText("ENABLING_OPTIMIZATION", targetTweak.Title) : AppOptimizerText("RESTORING_DEFAULT", targetTweak.Title));
                        // Disabling the switch blocks a second click while the awaited Apply or
                        // Revert is still running.
                        toggleSwitch.IsEnabled = false;

                        // Apply runs when the switch was turned on and Revert when it was turned
                        // off. On failure the switch goes back, so the badge and counts show the
                        // state before the click.
                        OperationResult result = requestedState ? await tweakManager.Apply(targetTweak) : await tweakManager.Revert(targetTweak);
                        // Example: a switch that was on is clicked off and the Revert fails, so
                        // IsChecked becomes true again and the badge below is drawn as on.
                        if (!result.Success) toggleSwitch.IsChecked = !requestedState;
                        UpdateTweakStatusBadge(statusBadge, statusText, group.Accent, toggleSwitch.IsChecked == true);
                        UpdateCounters();
                        if (activeStatsText != null)
                        {
                            // The active count comes from the checkbox states, not from a fresh
                            // status check.
                            int active = allToggles.Count(t => t.Toggle.IsChecked == true);
                            // With 18 cards and 4 switches on, this reads "🚀 4 / 18 APP TWEAKS
                            // ACTIVE". The text turns green when the count is above zero and grey
                            // at zero.
                            activeStatsText.Text = $"🚀 {active} / {allToggles.Count} APP TWEAKS ACTIVE";
                            activeStatsText.Foreground = new SolidColorBrush(active > 0 ? Color.FromRgb(16, 185, 129) : Color.FromRgb(156, 163, 175));
                        }

                        // The busy text is localised through AppOptimizerText with the tweak title
                        // on success, but on failure the tweak manager's own message is shown as
                        // it is.
                        SetBusy(false, result.Success
                            ? (requestedState ? AppOptimizerText("APPLIED_SUCCESS", targetTweak.Title) : AppOptimizerText("REVERTED_SUCCESS", targetTweak.Title))
                            : result.Message);

                        // The switch is re-enabled only after the badge, the counters and the busy
                        // state have all been updated.
                        toggleSwitch.IsEnabled = true;
                    };

                    tweakRightStack.Children.Add(statusBadge);
                    tweakRightStack.Children.Add(toggleSwitch);
                    tweakLayout.Children.Add(tweakRightStack);
                    tweakCard.Child = tweakLayout;
                    groupPanel.Children.Add(tweakCard);

                    // The accent is stored with each entry so the batch handlers can redraw every
                    // badge in its own group's color.
                    allToggles.Add((targetTweak, toggleSwitch, statusText, statusBadge, group.Accent));
                }
            }

            // The group card is added even when none of its titles produced a card.
            groupBorder.Child = groupPanel;
            mainContainer.Children.Add(groupBorder);
        }

        // Counters and the hero text are refreshed once, after all cards exist.
        UpdateCounters();
        // This count reads the initial IsChecked values, which came straight from the status
        // checks. It therefore replaces the scanning text with the state found on load.
        int activeAtRender = allToggles.Count(t => t.Toggle.IsChecked == true);
        activeStatsText.Text = $"🚀 {activeAtRender} / {allToggles.Count} APP TWEAKS ACTIVE";
        activeStatsText.Foreground = new SolidColorBrush(activeAtRender > 0 ? Color.FromRgb(16, 185, 129) : Color.FromRgb(156, 163, 175));

        // This handler is attached after the loop, so allToggles is already complete when it runs.
        // A switch is turned on only when its apply succeeded; the last failure replaces the
        // success text.
        applyAllBtn.Click += async (s, e) =>
        {
            // Tweaks are applied one after another in card order, each awaited before the next
            // starts. The busy state covers the whole batch.
            SetBusy(true, AppOptimizerText("APPLYING_ALL_OPTIMIZATIONS"));
            string? failure = null;
            foreach (var entry in allToggles)
            {
                // Each switch is disabled only while its own Apply is pending, so switches later
                // in the list can still be clicked during the batch.
                entry.Toggle.IsEnabled = false;
                var result = await tweakManager.Apply(entry.Tweak);
                // A tweak that is already on and applies again successfully stays checked, so the
                // final count only grows or stays the same.
                if (result.Success) entry.Toggle.IsChecked = true; else failure = result.Message;
                UpdateTweakStatusBadge(entry.StatusBadge, entry.Status, entry.Color, entry.Toggle.IsChecked == true);
                entry.Toggle.IsEnabled = true;
            }
            // Example: with 18 entries all off, if 3 applies fail, the counter ends at "15 / 18"
            // and the busy text shows the third failure's message.
            UpdateCounters();
            if (activeStatsText != null)
            {
                int active = allToggles.Count(t => t.Toggle.IsChecked == true);
                activeStatsText.Text = $"🚀 {active} / {allToggles.Count} APP TWEAKS ACTIVE";
                activeStatsText.Foreground = new SolidColorBrush(active > 0 ? Color.FromRgb(16, 185, 129) : Color.FromRgb(156, 163, 175));
            }
            // The success text is used only when no entry failed, so a single failure anywhere in
            // the batch replaces it.
            SetBusy(false, failure ?? AppOptimizerText("ALL_OPTIMIZATIONS_APPLIED"));
        };

        // This mirrors apply-all: a switch is turned off only when its revert succeeded.
        revertAllBtn.Click += async (s, e) =>
        {
            // Reverts run sequentially in card order, each awaited before the next, under one busy
            // state.
            SetBusy(true, AppOptimizerText("REVERTING_TO_STOCK"));
            string? failure = null;
            foreach (var entry in allToggles)
            {
                entry.Toggle.IsEnabled = false;
                var result = await tweakManager.Revert(entry.Tweak);
                // A failed revert leaves its switch unchanged, so the card still shows it as on,
                // while the failure text is overwritten by any later failure.
                if (result.Success) entry.Toggle.IsChecked = false; else failure = result.Message;
                UpdateTweakStatusBadge(entry.StatusBadge, entry.Status, entry.Color, entry.Toggle.IsChecked == true);
                entry.Toggle.IsEnabled = true;
            }
            // Example: with 10 switches on and 2 reverts failing, the counter ends at "2 / 18" and
            // the hero text turns green, because the count is still above zero.
            UpdateCounters();
            if (activeStatsText != null)
            {
                int active = allToggles.Count(t => t.Toggle.IsChecked == true);
                activeStatsText.Text = $"🚀 {active} / {allToggles.Count} APP TWEAKS ACTIVE";
                activeStatsText.Foreground = new SolidColorBrush(active > 0 ? Color.FromRgb(16, 185, 129) : Color.FromRgb(156, 163, 175));
            }
            // As with apply-all, the localised success text appears only when every revert
            // succeeded.
            SetBusy(false, failure ?? AppOptimizerText("ALL_OPTIMIZATIONS_REVERTED"));
        };

        // Attaching the container here shows the whole page at once, after every status check and
        // every handler has been set up.
        ContentPanel.Children.Add(mainContainer);
    }
}
