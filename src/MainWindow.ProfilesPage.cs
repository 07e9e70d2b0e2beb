/*
 * Builds the profiles screen by clearing ContentPanel and stacking, top to bottom, an account card
 * for the current session, a fixed safety banner, a section header, and then either an empty-state
 * card or one card per locally saved profile. Everything above the header is added synchronously.
 * The profile list is then fetched with an await, and the method checks that its header is still
 * in the panel before adding more. Buttons hand off to other MainWindow methods for saving,
 * importing, running, exporting and deleting profiles and for the login flow, and each card's
 * handlers capture the profile that card was built for.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Each call builds every control anew from the current session, live tweak count, theme and
    /// stored profiles; no control from a previous call is reused.
    /// </summary>
    private async Task LoadProfilesScreenAsync()
    {
        // Clearing first means the header check after the await works: any later rebuild of the
        // panel removes this call's header, and this call can then tell that its screen is gone.
        ContentPanel.Children.Clear();

        // The session is read once, so the badge, avatar and gamer tag show the state at the
        // moment of rendering and do not change until the screen is rebuilt.
        var session = FirebaseAuthService.Instance.CurrentSession;

        // Only this count and the theme name make the snapshot line below vary; the rest of that
        // line is fixed text.
        var liveAppliedCount = tweakManager.CountLiveAppliedTweaks();
        var hardware = HardwareProfile.Detect();

        // 0. 👤 LOGGED IN / GUEST IDENTIFICATION CARD
        var accountCard = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 18, 22, 18),
            Margin = new Thickness(0, 0, 0, 16)
        };

        // The star column takes all leftover width for the account text, and the Auto column is
        // sized to the buttons, which keeps the buttons pinned to the right edge.
        var accGrid = new Grid();
        accGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        accGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var accInfo = new StackPanel();
        
        var headerRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        headerRow.Children.Add(new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock { Text = "CROSS-PC PROFILE ENGINE", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
        });

        // A logged-in session gets a dark blue badge with a light blue border and text that
        // includes the email; a guest gets a near-black badge styled with the theme's border and
        // muted brushes.
        var loginStatusBadge = new Border
        {
            Background = session.IsLoggedIn ? new SolidColorBrush(Color.FromRgb(12, 35, 64)) : new SolidColorBrush(Color.FromRgb(20, 20, 26)),
            BorderBrush = session.IsLoggedIn ? new SolidColorBrush(Color.FromRgb(56, 189, 248)) : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Child = new TextBlock
            {
                Text = session.IsLoggedIn ? $"☁️ CLOUD SYNCED ({session.Email})" : "🎮 LOCAL GUEST MODE",
                FontSize = 8.5,
                FontWeight = FontWeights.Bold,
                Foreground = session.IsLoggedIn ? new SolidColorBrush(Color.FromRgb(56, 189, 248)) : (Brush)FindResource("MutedBrush")
            }
        };
        headerRow.Children.Add(loginStatusBadge);
        accInfo.Children.Add(headerRow);

        var nameRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        nameRow.Children.Add(new TextBlock
        {
            Text = GetAvatarEmoji(session.AvatarId),
            FontSize = 24,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        });
        // A null, empty or whitespace-only gamer tag falls back to the fixed name "PlanetGamer",
        // so the name row is never blank.
        nameRow.Children.Add(new TextBlock
        {
            Text = string.IsNullOrWhiteSpace(session.GamerTag) ? "PlanetGamer" : session.GamerTag,
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        });
        accInfo.Children.Add(nameRow);

        accInfo.Children.Add(new TextBlock
        {
            Text = $"PC Snapshot: {liveAppliedCount} active optimizations · 0-delay repeat rate · Auto 0.5ms Timer Lock · {themeManager.CurrentTheme.Name}",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 2, 0, 0)
        });

        // accInfo never has a column set, so it stays in column 0, the star column.
        accGrid.Children.Add(accInfo);

        var accBtnPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        
        var saveBtn = new Button
        {
            Content = "💾 Save Current Setup as Profile",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Padding = new Thickness(14, 8, 14, 8),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The handler is an async lambda on a void-returning event, so the click returns at the
        // first await and any exception from the awaited task is raised on the UI dispatcher
        // rather than returned to a caller.
        saveBtn.Click += async (_, _) => await SaveCurrentSetupAsProfileAsync();
        accBtnPanel.Children.Add(saveBtn);

        var importBtn = new Button
        {
            Content = "📂 Run .planetprofile from PC",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(14, 8, 14, 8),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        importBtn.Click += async (_, _) => await ImportProfileFromFileAsync();
        accBtnPanel.Children.Add(importBtn);
        
        var editBtn = new Button
        {
            Content = "👤 Edit Account",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Padding = new Thickness(12, 8, 12, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // The login flag is cleared before the call, so RunLoginFlow runs while the window is
        // marked as logged out.
        editBtn.Click += (_, _) =>
        {
            _isLoggedIn = false;
            RunLoginFlow();
        };
        accBtnPanel.Children.Add(editBtn);
        
        Grid.SetColumn(accBtnPanel, 1);
        accGrid.Children.Add(accBtnPanel);
        
        accountCard.Child = accGrid;
        ContentPanel.Children.Add(accountCard);

        // 0.5 🛡️ SAFETY BANNER
        var safetyBanner = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(10, 16, 26)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 58, 95)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 16)
        };

        // The icon column is sized to the emoji, and the text takes the remaining width so its
        // wrapped lines fill the banner.
        var safetyGrid = new Grid();
        safetyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        safetyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var safetyIcon = new TextBlock { Text = "🛡️", FontSize = 22, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 14, 0) };
        safetyGrid.Children.Add(safetyIcon);

        var safetyTextPanel = new StackPanel();
        safetyTextPanel.Children.Add(new TextBlock
        {
            Text = "SMART HARDWARE CRASH-GUARD & RESTORE POINT SAFETY",
            FontSize = 10,
            FontWeight = FontWeights.ExtraBold,
            Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
            Margin = new Thickness(0, 0, 0, 2)
        });
        // This text is fixed and does not depend on the detected hardware or the session.
        safetyTextPanel.Children.Add(new TextBlock
        {
            Text = "When you run a profile on any PC, Planet Tweaks automatically generates a Windows System Restore point and scans the target machine's hardware. Incompatible tweaks (e.g., NVIDIA tweaks on AMD GPUs, or Desktop tweaks on Laptops) are automatically skipped so your system never crashes.",
            FontSize = 11,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = System.Windows.TextWrapping.Wrap,
            LineHeight = 15
        });
        // The icon is left in the default column 0, and only the text panel needs an explicit
        // column.
        Grid.SetColumn(safetyTextPanel, 1);
        safetyGrid.Children.Add(safetyTextPanel);

        safetyBanner.Child = safetyGrid;
        ContentPanel.Children.Add(safetyBanner);

        // 1. LIST OF SAVED PROFILES
        var savedProfilesHeader = new TextBlock
        {
            Text = "SAVED PRESETS & PROFILES READY TO RUN",
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(4, 4, 0, 10)
        };
        ContentPanel.Children.Add(savedProfilesHeader);

        // The await resumes on the UI thread's captured context, so the code after it can keep
        // touching ContentPanel. The controls added above are already visible while the list
        // loads.
        var savedProfiles = await ProfileManagerService.Instance.GetLocalProfilesAsync();
        // A later reload or another screen may have replaced this header while the list loaded.
        if (!ContentPanel.Children.Contains(savedProfilesHeader)) return;

        // With no profiles, a single empty-state card is added and the method returns before the
        // loop, so no run, export or delete buttons appear.
        if (savedProfiles.Count == 0)
        {
            var emptyCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(24, 28, 24, 28),
                Margin = new Thickness(0, 0, 0, 10)
            };
            var emptyStack = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            emptyStack.Children.Add(new TextBlock { Text = "📁", FontSize = 28, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) });
            emptyStack.Children.Add(new TextBlock { Text = "No Saved Profiles Yet", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 4) });
            emptyStack.Children.Add(new TextBlock { Text = "Click 'Save Current Setup as Profile' above to snapshot your PC's tweaks and macros, or click 'Run .planetprofile from PC' to import one.", FontSize = 11, Foreground = (Brush)FindResource("MutedBrush"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, TextAlignment = TextAlignment.Center });
            emptyCard.Child = emptyStack;
            ContentPanel.Children.Add(emptyCard);
            return;
        }

        // Each profile gets a card with the same two-column layout as the account card, with info
        // on the left and buttons on the right. Cards are added in the order the list returns
        // them.
        foreach (var profile in savedProfiles)
        {
            var profCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var pGrid = new Grid();
            pGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var pInfo = new StackPanel();
            var titleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            titleRow.Children.Add(new TextBlock
            {
                Text = GetAvatarEmoji(profile.AuthorAvatarId),
                FontSize = 16,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            });
            titleRow.Children.Add(new TextBlock
            {
                Text = profile.Name,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            });
            
            var badgeBorder = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(8, 0, 0, 0),
                Child = new TextBlock { Text = $"BY {profile.AuthorGamerTag.ToUpperInvariant()}", FontSize = 8, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            };
            titleRow.Children.Add(badgeBorder);
            pInfo.Children.Add(titleRow);

            pInfo.Children.Add(new TextBlock
            {
                Text = profile.Description,
                FontSize = 11,
                Foreground = (Brush)FindResource("MutedBrush"),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            });

            var pMetrics = new WrapPanel();
            // Titles take priority over ids when counting, and zero is used when both are null.
            // For example, titles null and five ids give 5; three titles and five ids give 3; an
            // empty title list gives 0 even if ids exist.
            int tweakCount = profile.AppliedTweakTitles?.Count ?? profile.AppliedTweakIds?.Count ?? 0;
            pMetrics.Children.Add(CreateMetaTag($"⚡ {tweakCount} Tweaks"));
            // The FilterKeys tag shows delay then repeat; for example, 0 and 10 render as
            // "FilterKeys 0/10ms". It appears only when the profile turns that setting on.
            if (profile.ConfigureFilterKeys) pMetrics.Children.Add(CreateMetaTag($"⌨️ FilterKeys {profile.FilterKeysDelayMs}/{profile.FilterKeysRepeatMs}ms"));
            if (profile.AutoLockTimerResolution) pMetrics.Children.Add(CreateMetaTag("⏱️ 0.5ms Timer Lock"));
            // The restore point and crash-guard tags are added to every card whatever the
            // profile's settings.
            pMetrics.Children.Add(CreateMetaTag("🛡️ Restore Point"));
            pMetrics.Children.Add(CreateMetaTag("🧠 Crash-Guard"));
            
            pInfo.Children.Add(pMetrics);
            pGrid.Children.Add(pInfo);

            var pBtns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            
            var runBtn = new Button
            {
                Content = "⚡ 1-Click Run on this PC",
                Background = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 11,
                Padding = new Thickness(14, 8, 14, 8),
                Margin = new Thickness(0, 0, 8, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // A foreach variable is fresh on each iteration, so each card's run, export and delete
            // handlers act on that card's own profile and not on the last one in the list.
            runBtn.Click += async (_, _) => await RunProfilePipelineAsync(profile);
            pBtns.Children.Add(runBtn);

            var shareBtn = new Button
            {
                Content = "📤 Export",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontWeight = FontWeights.SemiBold,
                FontSize = 10.5,
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 0, 6, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            shareBtn.Click += async (_, _) => await ExportProfileToFileAsync(profile);
            pBtns.Children.Add(shareBtn);

            // The profile with this exact id gets no delete button, so it can still be run and
            // exported but not removed from this screen. Every other profile gets one.
            if (profile.Id != "preset_esports_standard")
            {
                var deleteBtn = new Button
                {
                    Content = "🗑️",
                    Background = (Brush)FindResource("SidebarBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (Brush)FindResource("MutedBrush"),
                    FontSize = 11,
                    Padding = new Thickness(8, 7, 8, 7),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = "Delete local preset"
                };
                // Only the id is passed to the delete call, while run and export receive the whole
                // profile object.
                deleteBtn.Click += async (_, _) => await DeleteLocalProfileAsync(profile.Id);
                pBtns.Children.Add(deleteBtn);
            }

            // The button row goes to the Auto column; the info panel stays in column 0 and wraps
            // its description within the remaining width.
            Grid.SetColumn(pBtns, 1);
            pGrid.Children.Add(pBtns);
            profCard.Child = pGrid;
            ContentPanel.Children.Add(profCard);
        }
    }
}
