using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow
{
    private async Task RenderRandomHubAndSubTabsAsync()
    {
        CleanupAntiGhostingTester();
        ContentPanel.Children.Clear();
        if (CategoryHeaderGrid != null) CategoryHeaderGrid.Visibility = Visibility.Collapsed;
        if (PaginationGrid != null) PaginationGrid.Visibility = Visibility.Collapsed;

        switch (_activeRandomSubTab)
        {
            case "snaptap":
                RenderRandomSnapTapView();
                break;
            case "prelaunch":
                RenderRandomPreLaunchView();
                break;
            case "antighosting":
                RenderRandomAntiGhostingView();
                break;
            case "sens":
                RenderRandomSensConverterView();
                break;
            case "setupcodes":
                RenderRandomSetupCodesView();
                break;
            case "clipcompressor":
                RenderRandomClipCompressorView();
                break;
            case "headphonestudio":
                RenderRandomHeadphoneStudioView();
                break;
            case "randomtweaks":
                RenderRandomTweaksView();
                break;
            default:
                PageEyebrow.Text = "MODULAR SUB-TABS VAULT";
                PageTitle.Text = "🎲 Random";
                PageStatus.Text = "8 SUB-TABS READY";
                PageCount.Text = string.Empty;
                SectionSummary.Text = "Random Tweaks (Chris Titus / Hone / ExitLag) · Snap Tap (SOCD) · Pre-Launch · Anti-Ghosting · Sens Converter · Setup Codes · Clip Compressor · Headphone Studio";

                var hubCard = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(16),
                    Padding = new Thickness(22, 18, 22, 22),
                    Margin = new Thickness(0, 0, 0, 16)
                };

                var hubStack = new StackPanel();

                var heroGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
                heroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                heroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var leftSide = new StackPanel();
                var badgePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
                badgePanel.Children.Add(new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(8, 2, 8, 2),
                    Margin = new Thickness(0, 0, 8, 0),
                    Child = new TextBlock
                    {
                        Text = "🎲 NESTED SUB-TAB HUB",
                        FontSize = 9,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("AccentBrush")
                    }
                });
                leftSide.Children.Add(badgePanel);
                leftSide.Children.Add(new TextBlock { Text = "Random Tools & Modular Sub-Tabs", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
                leftSide.Children.Add(new TextBlock { Text = "Click Open on any square tile below to launch that tool right inside this hub without cluttering your sidebar.", FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 3, 0, 0) });

                Grid.SetColumn(leftSide, 0);
                heroGrid.Children.Add(leftSide);
                hubStack.Children.Add(heroGrid);

                hubStack.Children.Add(new Border { Height = 1, Background = (Brush)FindResource("CardBorderBrush"), Opacity = 0.55, Margin = new Thickness(0, 0, 0, 16) });

                var tileGrid = new WrapPanel { Orientation = Orientation.Horizontal };

                bool snapOn = SnapTapService.Instance.Config.IsEnabled;
                tileGrid.Children.Add(CreateRandomSubTile("⚡", "Snap Tap / SOCD", snapOn ? "● ACTIVE" : "STANDBY", snapOn,
                    "Instant A/D last-input counter-strafing so holding both directions never freezes your movement.", async () =>
                    {
                        _activeRandomSubTab = "snaptap";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                var preConfig = PreLaunchService.Instance.Config;
                bool anyPreConfigure = preConfig.AppsToClose.Count > 0 || preConfig.ItemsToOpen.Count > 0;
                tileGrid.Children.Add(CreateRandomSubTile("🚀", "Pre-Launch Builder", anyPreConfigure ? $"{preConfig.AppsToClose.Count}C · {preConfig.ItemsToOpen.Count}O" : "ROUTINE", anyPreConfigure,
                    "Close RAM hogs, launch Spotify + Fortnite GeForce NOW shortcut, and lock 0.5ms timer in 1 click.", async () =>
                    {
                        _activeRandomSubTab = "prelaunch";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                bool antiGhostingActive = AntiGhostingFixService.Instance.IsFixApplied;
                tileGrid.Children.Add(CreateRandomSubTile("⌨️", "Anti-Ghosting & Fixer", antiGhostingActive ? "✓ FIX ON" : "TEST & FIX", antiGhostingActive,
                    "Live multi-key rollover tester + 100% reversible kbdclass buffer & USB key-drop fixer.", async () =>
                    {
                        _activeRandomSubTab = "antighosting";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                tileGrid.Children.Add(CreateRandomSubTile("📐", "Sensitivity & eDPI", "5 GAMES", false,
                    "Convert exact 360° mouse sensitivity & eDPI across Fortnite / GeForce NOW, Valorant, CS2, CoD & Apex.", async () =>
                    {
                        _activeRandomSubTab = "sens";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                tileGrid.Children.Add(CreateRandomSubTile("📦", "Shareable Setup Codes", "PLNT1 CODE", false,
                    "Export or paste a compact PLNT1-... code bundling your Crosshair, Remaps, Macros, Snap Tap & Theme.", async () =>
                    {
                        _activeRandomSubTab = "setupcodes";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                tileGrid.Children.Add(CreateRandomSubTile("🎬", "Clip Compressor", "10MB READY", false,
                    "1-Click transcode gaming clips to Discord 10MB cap via 720p / CRF 28 / AAC 96k with 0ms input delay.", async () =>
                    {
                        _activeRandomSubTab = "clipcompressor";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                bool studioActive = HeadphoneAudioBoosterService.IsLoudnessEqualizationActive(null) || HeadphoneAudioBoosterService.IsBassBoostActive(null);
                tileGrid.Children.Add(CreateRandomSubTile("🎧", "Headphone Studio", studioActive ? "● ACTIVE" : "APO STUDIO", studioActive,
                    "Hardware APO Loudness Equalization amplifier + 80Hz +12dB Sub-Bass Booster on active headphones.", async () =>
                    {
                        _activeRandomSubTab = "headphonestudio";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                tileGrid.Children.Add(CreateRandomSubTile("⚡", "Random Tweaks", "CHRIS TITUS / HONE", false,
                    "Curated esports optimizations from Chris Titus WinUtil, Hone, and ExitLag (Fast Startup killer, background app freeze, tournament updates, telemetry stripper, TCP pacing).", async () =>
                    {
                        _activeRandomSubTab = "randomtweaks";
                        await RenderRandomHubAndSubTabsAsync();
                    }));

                if (appSettings.TabCategoryAssignments != null)
                {
                    foreach (var assignment in appSettings.TabCategoryAssignments)
                    {
                        if (assignment.Value != null && assignment.Value.Contains("Random", StringComparison.OrdinalIgnoreCase))
                        {
                            string assignedTab = assignment.Key;
                            if (!assignedTab.Equals("Random", StringComparison.OrdinalIgnoreCase))
                            {
                                var tabInfo = GetTabInfo(assignedTab);
                                tileGrid.Children.Add(CreateRandomSubTile(tabInfo.Icon, assignedTab, "PINNED TAB", false, tabInfo.Description, async () =>
                                {
                                    SelectNavigation(assignedTab);
                                    await RenderCategoryAsync(assignedTab);
                                }));
                            }
                        }
                    }
                }

                hubStack.Children.Add(tileGrid);
                hubCard.Child = hubStack;
                ContentPanel.Children.Add(hubCard);
                await Task.CompletedTask;
                break;
        }
    }

    private Border CreateRandomBackHeader(string subTitle, string subBadge, string summary)
    {
        PageEyebrow.Text = $"RANDOM HUB / {subBadge}";
        PageTitle.Text = subTitle;
        SectionSummary.Text = summary;

        var headerHost = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 14)
        };

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var backBtn = new Button
        {
            Content = "← Back to Random Hub",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 14, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        backBtn.Click += async (_, _) =>
        {
            CleanupAntiGhostingTester();
            _activeRandomSubTab = "hub";
            await RenderRandomHubAndSubTabsAsync();
        };
        Grid.SetColumn(backBtn, 0);
        grid.Children.Add(backBtn);

        var statusTxt = new TextBlock
        {
            Text = summary,
            FontSize = 12,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(statusTxt, 1);
        grid.Children.Add(statusTxt);

        headerHost.Child = grid;
        return headerHost;
    }

    private void RenderRandomSnapTapView()
    {
        ContentPanel.Children.Add(CreateRandomBackHeader("⚡ Snap Tap / SOCD Movement", "SNAP TAP", "Zero-delay last-input priority for A/D strafing — zero registry changes, instant state reset."));

        var svc = SnapTapService.Instance;
        bool isOn = svc.Config.IsEnabled;
        bool wsOn = svc.Config.EnableForwardBack;

        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = isOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(20, 18, 20, 18),
            Margin = new Thickness(0, 0, 0, 14)
        };

        var stack = new StackPanel();

        var headerRow = new Grid { Margin = new Thickness(0, 0, 0, 14) };
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var left = new StackPanel();
        left.Children.Add(new TextBlock { Text = "A / D Last-Input Counter-Strafe Priority", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        left.Children.Add(new TextBlock { Text = "Normally in Windows, holding A and pressing D cancels both directions and freezes your character. With Snap Tap active, Planet Tweaks immediately releases the older direction and resumes it the millisecond you let go of the newer key.", FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 5, 18, 0) });
        Grid.SetColumn(left, 0);
        headerRow.Children.Add(left);

        var toggleBtn = new Button
        {
            Content = isOn ? "⚡ SNAP TAP: ACTIVE" : "○ ENABLE SNAP TAP",
            Background = isOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1.2),
            Foreground = isOn ? Brushes.Black : (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            FontSize = 12.5,
            Padding = new Thickness(18, 10, 18, 10),
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        toggleBtn.Click += (_, _) =>
        {
            svc.SetEnabled(!isOn);
            ShowNotification(svc.Config.IsEnabled ? "⚡ Snap Tap (A/D SOCD) enabled!" : "🛡️ Snap Tap disabled & movement keys released.", true);
            RenderRandomSnapTapViewReset();
        };
        Grid.SetColumn(toggleBtn, 1);
        headerRow.Children.Add(toggleBtn);
        stack.Children.Add(headerRow);

        var actionRow = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        var wsBtn = new Button
        {
            Content = wsOn ? "✓ W / S Forward-Back Priority: ON" : "W / S Forward-Back Priority: OFF",
            Background = wsOn ? (Brush)FindResource("AccentBadgeBrush") : (Brush)FindResource("SidebarBrush"),
            BorderBrush = wsOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = wsOn ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 7, 14, 7),
            Margin = new Thickness(0, 0, 10, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        wsBtn.Click += (_, _) =>
        {
            svc.SetForwardBack(!wsOn);
            ShowNotification(svc.Config.EnableForwardBack ? "W/S forward-back SOCD enabled." : "W/S forward-back SOCD disabled (A/D only).", true);
            RenderRandomSnapTapViewReset();
        };
        actionRow.Children.Add(wsBtn);

        var resetBtn = new Button
        {
            Content = "🛠️ Reset Movement State",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 7, 14, 7),
            Margin = new Thickness(0, 0, 10, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        resetBtn.Click += (_, _) =>
        {
            planet_tweaks.Infrastructure.FastInputService.ResetSnapTapState();
            ShowNotification("🛠️ Cleared W/A/S/D Snap Tap state.", true);
            RenderRandomSnapTapViewReset();
        };
        actionRow.Children.Add(resetBtn);

        actionRow.Children.Add(new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 7, 12, 7),
            Margin = new Thickness(0, 0, 0, 8),
            Child = new TextBlock
            {
                Text = $"Counter-Strafes Triggered This Session: {planet_tweaks.Infrastructure.FastInputService.SnapTapCounterStrafeCount}",
                FontSize = 11.5,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush")
            }
        });

        stack.Children.Add(actionRow);
        card.Child = stack;
        ContentPanel.Children.Add(card);
    }

    private void RenderRandomSnapTapViewReset()
    {
        ContentPanel.Children.Clear();
        RenderRandomSnapTapView();
    }
}
