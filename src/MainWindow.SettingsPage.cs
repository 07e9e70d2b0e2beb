/*
 * Builds the settings page of the main window in code: a header card, a row of five sub-tab
 * buttons, then the cards of the one sub-tab named by _settingsActiveSubTab, all added to
 * ContentPanel. Many handlers change a setting, a service or a field and then call RenderSettings
 * again, so the page is redrawn from the new state instead of being edited piece by piece. The
 * page reads and writes shared state: appSettings (persisted with SaveAsync), themeManager,
 * tweakManager, the owner-vault fields and the FirebaseAuthService session. The icon buttons and
 * the update controls are the exceptions: they restyle their own controls in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the whole settings page on every call: clears ContentPanel, adds the header
        /// card and the sub-tab row, then the cards of exactly one sub-tab chosen by
        /// _settingsActiveSubTab. Handlers that change state call this method again instead of
        /// patching controls in place. If _settingsActiveSubTab matches none of the five ids, only
        /// the header and the tab row are shown.
        /// </summary>
        private void RenderSettings()
        {
            // Custom dynamic tab switcher button helper
            Button CreateSettingsTabBtn(string tabId, string label, string icon)
            {
                // Active styling is decided when the button is built. It stays correct only
                // because every tab click rebuilds the page.
                bool isActive = _settingsActiveSubTab == tabId;
                // Inactive tabs get a white fill at alpha 30 of 255, about 12 percent opaque, with
                // the card border brush. The active tab uses the accent brush for both fill and
                // border, with black text. FindResource throws when a key is missing, so every key
                // used here must exist in the window's or the application's resources, or the
                // whole page fails to render.
                var btn = new Button
                {
                    Content = $"{icon}  {label}",
                    Background = isActive ? (Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                    Foreground = isActive ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Padding = new Thickness(16, 9, 16, 9),
                    Margin = new Thickness(0, 0, 10, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderThickness = new Thickness(1),
                    BorderBrush = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush")
                };

                // Each call of the local function gets its own tabId parameter, so each of the
                // five buttons captures a distinct id. No loop variable is shared between the
                // handlers.
                btn.Click += (_, _) =>
                {
                    // The id must be stored before the rebuild, because RenderSettings reads it to
                    // pick the tab.
                    _settingsActiveSubTab = tabId;
                    // The rebuild replaces the very button that raised this Click with a fresh
                    // one. Nothing after this line touches the old button, so its removal from the
                    // panel does no harm.
                    RenderSettings();
                };
                return btn;
            }

            // These three labels live outside ContentPanel, so the Clear below does not reset
            // them. They are set here on each call, and the settings page shows no item count,
            // which is why the counter is blanked.
            SectionSummary.Text = "Esports Identity · Liquid Themes · Modular Engines · System Hardening · Cloud Releases";
            PageStatus.Text = "Settings";
            PageCount.Text = string.Empty;
            // Every call appends new cards, so the old ones must go first or the page would stack
            // duplicates.
            ContentPanel.Children.Clear();

            // Settings Header Branding Card
            var headerCard = new Border
            {
                Background = new LinearGradientBrush(Color.FromArgb(45, 15, 23, 42), Color.FromArgb(20, 2, 6, 23), new Point(0, 0), new Point(1, 1)),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(22, 16, 22, 16),
                Margin = new Thickness(0, 0, 0, 16)
            };

            // Top to bottom, the header stack holds the badge row, the page title and a one-line
            // description. StackPanel lays its children out in the order they are added further
            // down.
            var headerStack = new StackPanel();
            // The badges sit left to right in add order. Each badge carries its own 8-unit right
            // margin, except the last, so the spacing comes from the badges rather than from the
            // panel.
            var headerBadges = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            
            var defaultBadge = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                Margin = new Thickness(0, 0, 8, 0),
                Child = new TextBlock { Text = "⚙️ SYSTEM PREFERENCES", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            };

            // The version text comes from AutoUpdateService.CurrentVersionString. The updates
            // sub-tab reads the same value for its badge, its installed-version line and its notes
            // title, so every version label on the page has one source.
            var buildBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 16, 185, 129)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(52, 211, 153)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                Margin = new Thickness(0, 0, 8, 0),
                Child = new TextBlock { Text = $"v{planet_tweaks.Services.AutoUpdateService.CurrentVersionString} NOVA TITAN", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153)) }
            };

            // A fill alpha of 40 of 255 is about 16 percent opaque (40 / 255 ≈ 0.157). Paired with
            // a full-strength border and text, this is the pattern the tinted badges on this page
            // follow: a light fill with a solid outline.
            var engineBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 56, 189, 248)),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                Margin = new Thickness(0, 0, 8, 0),
                Child = new TextBlock { Text = "⚡ ZERO LATENCY ENGINE", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            };

            // The last badge has no right margin, so the row ends flush with its text.
            var cloudBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 168, 85, 247)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(192, 132, 252)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3, 8, 3),
                Child = new TextBlock { Text = "☁️ SUPABASE CLOUD ACTIVE", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(192, 132, 252)) }
            };

            // The add order sets the left-to-right order of the four badges.
            headerBadges.Children.Add(defaultBadge);
            headerBadges.Children.Add(buildBadge);
            headerBadges.Children.Add(engineBadge);
            headerBadges.Children.Add(cloudBadge);
            headerStack.Children.Add(headerBadges);

            headerStack.Children.Add(new TextBlock
            {
                Text = "Settings & Hardware Customization",
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 3)
            });
            headerStack.Children.Add(new TextBlock
            {
                Text = "Configure your esports gamer profile, liquid UI themes, zero-overhead background engines, workspace layout, and cloud updates.",
                FontSize = 12,
                Foreground = (Brush)FindResource("TextSecondaryBrush")
            });
            // A Border takes a single Child, so the whole header is wrapped in one StackPanel
            // before it is attached.
            headerCard.Child = headerStack;
            // The header goes in before the tab row, and both go in before any sub-tab card. That
            // keeps them on top for every sub-tab.
            ContentPanel.Children.Add(headerCard);

            // Sub-Tab Navigation Row
            var tabNav = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
            // The first argument is the id compared with _settingsActiveSubTab. It must equal the
            // string tested by one of the sub-tab blocks below, with the same case, or a click
            // shows only the header and the tab row.
            tabNav.Children.Add(CreateSettingsTabBtn("identity", "Gamer Profile & Cloud", "👤"));
            tabNav.Children.Add(CreateSettingsTabBtn("engines", "Performance Engines", "⚡"));
            tabNav.Children.Add(CreateSettingsTabBtn("themes", "Themes & Aesthetics", "🎨"));
            tabNav.Children.Add(CreateSettingsTabBtn("system", "Workspace & Safety", "🛡️"));
            tabNav.Children.Add(CreateSettingsTabBtn("updates", "Cloud Releases & Info", "🚀"));
            // This sets only the display order of the tabs. The blocks below are tested in a
            // different order (identity, themes, system, engines, updates). Each block ends with
            // return, so at most one sub-tab's cards are added per call.
            ContentPanel.Children.Add(tabNav);

            // ---------- 1. GAMER PROFILE & CLOUD TAB ----------
            if (_settingsActiveSubTab == "identity")
            {
                // This card uses the same padding and bottom margin as the themes and workspace
                // cards, so the cards line up when you switch tabs.
                var profileCustomCard = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(16),
                    Padding = new Thickness(20, 18, 20, 18),
                    Margin = new Thickness(0, 0, 0, 18)
                };

                var profStack = new StackPanel();
                var profHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
                profHeader.Children.Add(new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "👤 ESPORTS IDENTITY", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                });
                profHeader.Children.Add(new TextBlock { Text = "Planet Account & Gamer Profile", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                profStack.Children.Add(profHeader);

                // Account Card
                var session = planet_tweaks.Services.FirebaseAuthService.Instance.CurrentSession;

                // The session is read once per render and captured by the save, sync and sign-out
                // handlers below. Handlers that change the account rebuild the page, and the
                // rebuild reads CurrentSession again.
                var accMainGrid = new Grid { Margin = new Thickness(0, 0, 0, 6) };
                // Three columns: the avatar (Auto), the name and tag block (Star, which takes the
                // rest), and the buttons (Auto). When the window narrows, the middle column
                // shrinks first, because the Auto columns keep the width of their content.
                accMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                accMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                accMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // 1. Avatar image picture circle
                var avatarBigBorder = new Border
                {
                    Width = 60, Height = 60,
                    CornerRadius = new CornerRadius(30),
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(2),
                    Margin = new Thickness(0, 0, 16, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                
                // The image and the emoji share one Grid cell, stacked on top of each other. The
                // code below makes only one of them visible.
                var avatarImgGrid = new Grid();
                // The clip centre (30,30) and radius 30 match the 60x60 border with corner radius
                // 30. Change all of them together, or the picture's corners show past the ring.
                avatarImgGrid.Clip = new System.Windows.Media.EllipseGeometry(new Point(30, 30), 30, 30);

                // UniformToFill scales the picture to cover the whole square and crops the
                // overflow. The ellipse clip then trims the corners, so a non-square picture keeps
                // its aspect ratio inside the circle.
                var userImageBig = new Image
                {
                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                    Visibility = Visibility.Collapsed
                };

                // The emoji text comes from GetAvatarEmoji called with session.AvatarId. The font
                // list falls back from Segoe UI Emoji to Segoe UI Symbol for any glyph the first
                // font lacks.
                var userEmojiBig = new TextBlock
                {
                    Text = GetAvatarEmoji(session.AvatarId),
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"),
                    FontSize = 28,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // The picture is used only when a path is set and the file exists. Otherwise the
                // emoji made from AvatarId stays visible and the image stays collapsed.
                if (!string.IsNullOrWhiteSpace(session.CustomAvatarPath) && File.Exists(session.CustomAvatarPath))
                {
                    // File.Exists passing does not guarantee a readable image. The file can still
                    // be locked, corrupt or not a picture at all, so the decode runs inside this
                    // try.
                    try
                    {
                        var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad decodes the whole file during EndInit. The file is not held open
                        // afterwards, and a bad image fails here inside the try.
                        bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        // A rooted path such as one starting with a drive letter becomes an
                        // absolute file URI. A relative path makes new Uri throw
                        // UriFormatException, and the catch below absorbs that as well.
                        bitmap.UriSource = new Uri(session.CustomAvatarPath);
                        // With OnLoad set, EndInit is where the file is actually read and decoded,
                        // so a bad file most likely throws at this line.
                        bitmap.EndInit();
                        userImageBig.Source = bitmap;
                        // The image is shown and the emoji hidden only after EndInit returns. A
                        // throw before this point leaves the emoji as the visible child.
                        userImageBig.Visibility = Visibility.Visible;
                        userEmojiBig.Visibility = Visibility.Collapsed;
                    }
                    catch
                    {
                        // If the image cannot be decoded, fall back to the emoji, so the circle is
                        // never empty.
                        userImageBig.Visibility = Visibility.Collapsed;
                        userEmojiBig.Visibility = Visibility.Visible;
                    }
                }

                // The image is added before the emoji. Later children in a Grid cell draw above
                // earlier ones, so if both were visible the emoji would cover the picture.
                avatarImgGrid.Children.Add(userImageBig);
                avatarImgGrid.Children.Add(userEmojiBig);
                avatarBigBorder.Child = avatarImgGrid;
                // The column index is an attached property that must match the definitions above:
                // 0 for the avatar, 1 for the info block, 2 for the buttons. An element with no
                // column set defaults to column 0 and would overlap the avatar.
                Grid.SetColumn(avatarBigBorder, 0);
                accMainGrid.Children.Add(avatarBigBorder);

                // 2. User Info & Inline Editable GamerTag
                var infoStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                var metaStack = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                
                // IsLoggedIn decides three things: the badge text and colors, whether the email is
                // shown, and, further down, whether Sign Out or Sign In is offered.
                bool isSynced = session.IsLoggedIn;
                // A synced account gets a green fill at alpha 40, with a solid green border and
                // text. A guest gets the accent badge brushes.
                metaStack.Children.Add(new Border
                {
                    Background = isSynced ? new SolidColorBrush(Color.FromArgb(40, 16, 185, 129)) : (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = isSynced ? new SolidColorBrush(Color.FromRgb(16, 185, 129)) : (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 1.5, 6, 1.5),
                    Margin = new Thickness(0, 0, 8, 0),
                    Child = new TextBlock { Text = isSynced ? "CLOUD SYNCED" : "OFFLINE GUEST", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = isSynced ? new SolidColorBrush(Color.FromRgb(16, 185, 129)) : (Brush)FindResource("AccentBrush") }
                });

                // The email line appears only for a signed-in session with a non-blank address. A
                // guest sees only the OFFLINE GUEST badge.
                if (isSynced && !string.IsNullOrWhiteSpace(session.Email))
                {
                    metaStack.Children.Add(new TextBlock { Text = session.Email, FontSize = 10, Foreground = (Brush)FindResource("MutedBrush"), VerticalAlignment = VerticalAlignment.Center });
                }
                infoStack.Children.Add(metaStack);

                // Gamer Tag Display Container
                var gamerTagContainer = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(9, 12, 19)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Height = 42,
                    MaxWidth = 420,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(12, 3, 6, 3)
                };

                // Three columns: the game-pad icon (Auto), the text box (Star) and the save button
                // (Auto). Within the container's MaxWidth of 420, the text box gets whatever width
                // the icon and button leave.
                var tagGrid = new Grid();
                tagGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                tagGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                tagGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new TextBlock { Text = "🎮", FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol"), FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
                Grid.SetColumn(icon, 0);
                tagGrid.Children.Add(icon);

                // "PlanetGamer" is treated the same as an empty custom tag. The box then shows the
                // session's tag, or "PlanetGamer" if that is null.
                var tagBox = new TextBox
                {
                    Text = (string.IsNullOrWhiteSpace(appSettings.CustomGamerTag) || appSettings.CustomGamerTag == "PlanetGamer") ? (session.GamerTag ?? "PlanetGamer") : appSettings.CustomGamerTag,
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Foreground = Brushes.White,
                    CaretBrush = (Brush)FindResource("AccentBrush"),
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(0, 0, 8, 0)
                };

                // The TextBox has a border thickness of 0, so the container's border serves as the
                // field outline. Focus is shown by repainting that container with the accent
                // border and a slightly lighter fill.
                tagBox.GotFocus += (s, _) =>
                {
                    if (gamerTagContainer != null)
                    {
                        gamerTagContainer.BorderBrush = (Brush)FindResource("AccentBrush");
                        gamerTagContainer.Background = new SolidColorBrush(Color.FromRgb(15, 20, 31));
                    }
                };

                // LostFocus restores exactly the two brushes the container was created with. If
                // the default look changes, change the initializer and this handler together.
                tagBox.LostFocus += (s, _) =>
                {
                    if (gamerTagContainer != null)
                    {
                        gamerTagContainer.BorderBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                        gamerTagContainer.Background = new SolidColorBrush(Color.FromRgb(9, 12, 19));
                    }
                };
                Grid.SetColumn(tagBox, 1);
                tagGrid.Children.Add(tagBox);

                var saveTagBtn = new Button
                {
                    Content = "💾 Save GamerTag",
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (Brush)FindResource("AccentBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 10.5,
                    Padding = new Thickness(12, 5, 12, 5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // This implicit Border style is scoped to the save button's resources. It rounds
                // Borders that pick up the implicit style inside this button only.
                saveTagBtn.Resources.Add(typeof(Border), new Style(typeof(Border)) { Setters = { new Setter(Border.CornerRadiusProperty, new CornerRadius(7)) } });
                // Both the button and the KeyDown handler pass the live tagBox, so the value used
                // is whatever the box holds at that moment, not the text it was built with. The
                // session passed is the one captured at render time.
                saveTagBtn.Click += (_, _) => SaveGamerTag(tagBox, session);
                // Enter in the box saves exactly like the button; both go through
                // SaveGamerTag.
                tagBox.KeyDown += (s, e) => GamerTagBox_KeyDown(e, tagBox, session);
                // The save button goes in the Auto column on the right, so it keeps its natural
                // width while the text box takes the space between.
                Grid.SetColumn(saveTagBtn, 2);
                tagGrid.Children.Add(saveTagBtn);

                gamerTagContainer.Child = tagGrid;
                infoStack.Children.Add(gamerTagContainer);
                Grid.SetColumn(infoStack, 1);
                accMainGrid.Children.Add(infoStack);

                // 3. Upload / Change Image Buttons
                var picUploadStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                var selectPicButton = new Button
                {
                    Content = "📁 Change PFP",
                    Background = (Brush)FindResource("SidebarBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11,
                    Padding = new Thickness(12, 6, 12, 6),
                    Margin = new Thickness(0, 0, 8, 0),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // ShowDialog returns a nullable bool. Only true counts, so Cancel (false) and a
                // dialog closed any other way both leave the page untouched.
                selectPicButton.Click += (_, _) =>
                {
                    // The second filter entry, All Files, lets any file through. Whether it is a
                    // usable image is left to SetCustomAvatar and, on the next render, to the
                    // decode inside the try block above.
                    var dialog = new Microsoft.Win32.OpenFileDialog
                    {
                        Title = "Select Custom Profile Picture",
                        Filter = "Image Files (*.png;*.jpg;*.jpeg;*.webp;*.bmp)|*.png;*.jpg;*.jpeg;*.webp;*.bmp|All Files (*.*)|*.*"
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        // The page refreshes only when SetCustomAvatar returns true. A cancelled
                        // dialog or a false result leaves everything unchanged.
                        if (planet_tweaks.Services.FirebaseAuthService.Instance.SetCustomAvatar(dialog.FileName))
                        {
                            // The sidebar is refreshed before the rebuild, so both places show the
                            // new avatar.
                            UpdateAccountSidebarUI();
                            RenderSettings();
                            ShowNotification("✓ Profile picture updated!", true);
                        }
                    }
                };
                picUploadStack.Children.Add(selectPicButton);

                // Uses the same test as the picture display above, so Reset appears only when a
                // custom file is present.
                if (!string.IsNullOrWhiteSpace(session.CustomAvatarPath) && File.Exists(session.CustomAvatarPath))
                {
                    var resetPicButton = new Button
                    {
                        Content = "✕ Reset PFP",
                        Background = (Brush)FindResource("PanelBrush"),
                        BorderBrush = (Brush)FindResource("CardBorderBrush"),
                        BorderThickness = new Thickness(1),
                        Foreground = (Brush)FindResource("TextSecondaryBrush"),
                        FontSize = 10.5,
                        Padding = new Thickness(8, 6, 8, 6),
                        Margin = new Thickness(0, 0, 8, 0),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    // There is no confirmation step: one click removes the custom picture.
                    resetPicButton.Click += (_, _) =>
                    {
                        // Removal is followed by the same sidebar-then-page refresh as the change
                        // path, so both places fall back to the emoji together.
                        planet_tweaks.Services.FirebaseAuthService.Instance.RemoveCustomAvatar();
                        UpdateAccountSidebarUI();
                        RenderSettings();
                        ShowNotification("Reverted to default avatar.", true);
                    };
                    picUploadStack.Children.Add(resetPicButton);
                }

                var syncSupabaseBtn = new Button
                {
                    Content = "☁️ Sync Cloud",
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = (Brush)FindResource("AccentBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11,
                    Padding = new Thickness(12, 6, 12, 6),
                    Margin = new Thickness(0, 0, 8, 0),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // The button itself is handed to SyncCloudProfile, along with the session captured
                // when the page was built.
                syncSupabaseBtn.Click += (_, _) => SyncCloudProfile(syncSupabaseBtn, session);
                picUploadStack.Children.Add(syncSupabaseBtn);

                // Exactly one of Sign Out or Sign In is added. The choice uses the same IsLoggedIn
                // value as the badge above, so the badge and the button always agree.
                if (session.IsLoggedIn)
                {
                    var signOutBtn = new Button
                    {
                        Content = "Sign Out",
                        Background = (Brush)FindResource("PanelBrush"),
                        BorderBrush = new SolidColorBrush(Color.FromArgb(80, 239, 68, 68)),
                        BorderThickness = new Thickness(1),
                        Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 11,
                        Padding = new Thickness(12, 6, 12, 6),
                        Margin = new Thickness(0, 0, 8, 0),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    signOutBtn.Click += (_, _) =>
                    {
                        // Sign out first, so the sidebar and the rebuilt page both read the guest
                        // session before the account modal opens.
                        planet_tweaks.Services.FirebaseAuthService.Instance.SignOut();
                        UpdateAccountSidebarUI();
                        RenderSettings();
                        OpenAccountModal(false);
                        ShowNotification("Signed out. Switched to offline Guest mode.", true);
                    };
                    picUploadStack.Children.Add(signOutBtn);
                }
                else
                {
                    var signInBtn = new Button
                    {
                        Content = "⚡ Sign In / Cloud",
                        Background = (Brush)FindResource("AccentBrush"),
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 11,
                        Padding = new Thickness(14, 6, 14, 6),
                        Margin = new Thickness(0, 0, 8, 0),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    // Sign In only opens the account modal. This handler neither changes the
                    // session nor rebuilds the page.
                    signInBtn.Click += (_, _) => OpenAccountModal(false);
                    picUploadStack.Children.Add(signInBtn);
                }

                // The buttons sit in the last Auto column, so they hug the right edge at their
                // natural width.
                Grid.SetColumn(picUploadStack, 2);
                accMainGrid.Children.Add(picUploadStack);

                profStack.Children.Add(accMainGrid);
                profileCustomCard.Child = profStack;
                ContentPanel.Children.Add(profileCustomCard);
                // Every sub-tab block returns after adding its cards. The later if-statements
                // therefore never run for the same call, even though they are not chained with
                // else.
                return;
            }

            // ---------- 3. THEMES & AESTHETICS TAB ----------
            if (_settingsActiveSubTab == "themes")
            {
                // Theme Switcher
                var themeCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 18, 20, 18), Margin = new Thickness(0, 0, 0, 18) };
                var themeStack = new StackPanel();
                var themeHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                themeHeader.Children.Add(new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "🎨 VISUAL PALETTE", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                });
                themeHeader.Children.Add(new TextBlock { Text = "Full UI Themes & Window Styling", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                themeStack.Children.Add(themeHeader);
                themeStack.Children.Add(new TextBlock { Text = "Select a full-app liquid theme palette. Instantly updates background gradients, sidebars, cards, borders, typography, and accent highlights.", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 0, 14) });

                // The WrapPanel flows the fixed-width theme tiles into as many columns as fit.
                // Each tile is 245 wide plus a 12 right margin, so it takes 257 units. A 780-unit
                // content area therefore fits three tiles per row (3 × 257 = 771), and a fourth
                // wraps.
                var themeGrid = new WrapPanel { Margin = new Thickness(0, 0, 0, 14) };
                // There is one tile per entry in AvailableThemes, in that list's order. An empty
                // list leaves the grid empty, while the solid-mode toggle below still renders.
                foreach (var theme in themeManager.AvailableThemes)
                {
                    // Themes are matched by Id, not by name.
                    bool isActive = theme.Id == themeManager.CurrentTheme.Id;
                    // The tile is a Border rather than a Button, so it has no Click event and is
                    // not focusable by default. Selection comes from the MouseLeftButtonDown
                    // handler attached below.
                    var btn = new Border
                    {
                        Width = 245,
                        Background = (Brush)FindResource("SidebarBrush"),
                        BorderBrush = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
                        BorderThickness = new Thickness(isActive ? 2 : 1),
                        CornerRadius = new CornerRadius(12),
                        Padding = new Thickness(14, 12, 14, 12),
                        Margin = new Thickness(0, 0, 12, 12),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };

                    var stackBtn = new StackPanel();
                    var colorRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
                    
                    // Three swatches preview the theme: the accent color, the window gradient
                    // middle with the window border, and the panel gradient start with the card
                    // border. The first swatch gets a white ring only on the active tile
                    // (thickness 2 versus 0).
                    colorRow.Children.Add(new Border { Width = 22, Height = 22, CornerRadius = new CornerRadius(11), Background = new SolidColorBrush(theme.AccentColor), BorderBrush = Brushes.White, BorderThickness = new Thickness(isActive ? 2 : 0), Margin = new Thickness(0, 0, 8, 0) });
                    colorRow.Children.Add(new Border { Width = 22, Height = 22, CornerRadius = new CornerRadius(11), Background = new SolidColorBrush(theme.WindowGradientMid), BorderBrush = new SolidColorBrush(theme.WindowBorderColor), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 8, 0) });
                    colorRow.Children.Add(new Border { Width = 22, Height = 22, CornerRadius = new CornerRadius(11), Background = new SolidColorBrush(theme.PanelGradientStart), BorderBrush = new SolidColorBrush(theme.CardBorderColor), BorderThickness = new Thickness(1) });
                    
                    stackBtn.Children.Add(colorRow);

                    var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
                    nameRow.Children.Add(new TextBlock { Text = theme.Name, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), FontSize = 13 });
                    // The ACTIVE pill goes next to the name only on a tile whose Id matches
                    // CurrentTheme.Id.
                    if (isActive)
                    {
                        nameRow.Children.Add(new Border { Background = (Brush)FindResource("AccentBadgeBrush"), BorderBrush = (Brush)FindResource("AccentBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Padding = new Thickness(5, 1, 5, 1), Margin = new Thickness(8,0,0,0), Child = new TextBlock { Text = "ACTIVE", FontSize = 8.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") } });
                    }
                    stackBtn.Children.Add(nameRow);
                    stackBtn.Children.Add(new TextBlock { Text = theme.Description, FontSize = 10.5, Foreground = (Brush)FindResource("MutedBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0) });
                    
                    // Since C# 5, each foreach iteration has its own theme variable. The lambda
                    // attached next therefore captures this tile's theme and not the last one in
                    // the list.
                    btn.Child = stackBtn;
                    // Brushes read with FindResource are captured when the controls are built. The
                    // rebuild after ApplyTheme picks up the new theme's brushes.
                    btn.MouseLeftButtonDown += (_, _) => { themeManager.ApplyTheme(theme.Id, Resources); RenderSettings(); };
                    themeGrid.Children.Add(btn);
                }
                themeStack.Children.Add(themeGrid);

                // ZERO OVERHEAD TOGGLE
                var solidMode = themeManager.DisableTransparency;
                // The theme name and the solid-mode flag are read once for the label. The click
                // handler reads both again through themeManager after the change, and then the
                // rebuild relabels the button.
                string themeName = themeManager.CurrentTheme.Name;
                // When solid mode is on, the button uses the filled accent style with black text
                // and states the active mode. When it is off, the button uses the sidebar fill and
                // offers to enable the mode.
                var enableSolidModeButton = new Button
                {
                    Content = solidMode ? $"✓ {themeName} Solid Active (Zero DWM GPU Overhead)" : $"⚡ Enable {themeName} Solid Mode (Max Desktop FPS)",
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Padding = new Thickness(18, 9, 18, 9),
                    Background = solidMode ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
                    Foreground = solidMode ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 12,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(0, 0, 0, 12)
                };
                enableSolidModeButton.Click += (_, _) =>
                {
                    // Flips the flag, then reads the new value, so the notice describes the state
                    // just entered.
                    themeManager.SetDisableTransparency(!themeManager.DisableTransparency, Resources);
                    ShowNotification(themeManager.DisableTransparency ? $"{themeManager.CurrentTheme.Name} solid mode active. Compositor alpha overhead eliminated." : "Dynamic gradients and visual transparency enabled.", true);
                    RenderSettings();
                };
                themeStack.Children.Add(enableSolidModeButton);

                themeCard.Child = themeStack;
                ContentPanel.Children.Add(themeCard);

                // Desktop Icon Selector Card
                var iconCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 18, 20, 18), Margin = new Thickness(0, 0, 0, 18) };
                var iconStack = new StackPanel();
                var iconHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                iconHeader.Children.Add(new TextBlock { Text = "💎 App Icon & Desktop Branding (Lil Tjay 'TT' / Classic)", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
                iconStack.Children.Add(iconHeader);
                iconStack.Children.Add(new TextBlock
                {
                    Text = "Select your desktop shortcut, taskbar, and system tray icon. Switch to Lil Tjay's 3D Cyan Balloon 'TT' Art or keep the classic Planet Cyber emblem.",
                    FontSize = 12,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    Margin = new Thickness(0, 0, 0, 12),
                    TextWrapping = TextWrapping.Wrap
                });

                // The WrapPanel lets the two icon buttons drop onto a second line when the card is
                // too narrow for both.
                var iconSelectStack = new WrapPanel { Orientation = Orientation.Horizontal };
                
                // Any value other than "Classic", including an empty one, counts as the TT icon
                // being active.
                var ttBtn = new Button
                {
                    Content = appSettings.AppIconChoice != "Classic" ? "✓ 💎 Lil Tjay 'TT' (Active Icon)" : "💎 Switch to Lil Tjay 'TT' Icon",
                    Background = appSettings.AppIconChoice != "Classic" ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = appSettings.AppIconChoice != "Classic" ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Padding = new Thickness(16, 9, 16, 9),
                    Margin = new Thickness(0, 0, 12, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                // This test uses exact, case-sensitive equality with "Classic", mirroring the
                // ttBtn test, so exactly one of the two buttons starts highlighted. For example, a
                // stored value of "classic" in lower case highlights the TT button instead.
                var classicBtn = new Button
                {
                    Content = appSettings.AppIconChoice == "Classic" ? "✓ 🪐 Classic Planet Cyber (Active)" : "🪐 Switch to Classic Cyber Icon",
                    Background = appSettings.AppIconChoice == "Classic" ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    Foreground = appSettings.AppIconChoice == "Classic" ? Brushes.Black : (Brush)FindResource("TextSecondaryBrush"),
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Padding = new Thickness(16, 9, 16, 9),
                    Margin = new Thickness(0, 0, 12, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                // The icon buttons restyle themselves and each other in place instead of
                // rebuilding the page. Both handlers must set the same three properties on both
                // buttons to stay consistent.
                ttBtn.Click += (_, _) =>
                {
                    // Only the argument to UpdateAppIcon differs between the two handlers. The
                    // restyling that follows does not read appSettings, so both buttons show the
                    // new choice at once, without waiting for a rebuild.
                    UpdateAppIcon("LilTjayTT");
                    ttBtn.Content = "✓ 💎 Lil Tjay 'TT' (Active Icon)";
                    ttBtn.Background = (Brush)FindResource("AccentBrush");
                    ttBtn.Foreground = Brushes.Black;
                    classicBtn.Content = "🪐 Switch to Classic Cyber Icon";
                    classicBtn.Background = (Brush)FindResource("PanelBrush");
                    classicBtn.Foreground = (Brush)FindResource("TextSecondaryBrush");
                    ShowNotification("✓ Desktop shortcut, window, and tray icon switched to Lil Tjay 'TT' (No No)!", true);
                };

                classicBtn.Click += (_, _) =>
                {
                    UpdateAppIcon("Classic");
                    classicBtn.Content = "✓ 🪐 Classic Planet Cyber (Active)";
                    classicBtn.Background = (Brush)FindResource("AccentBrush");
                    classicBtn.Foreground = Brushes.Black;
                    ttBtn.Content = "💎 Switch to Lil Tjay 'TT' Icon";
                    ttBtn.Background = (Brush)FindResource("PanelBrush");
                    ttBtn.Foreground = (Brush)FindResource("TextPrimaryBrush");
                    ShowNotification("✓ App & Desktop icon reverted to Classic Planet Cyber emblem.", true);
                };

                // The add order puts the TT button first and the Classic button second in the
                // wrap.
                iconSelectStack.Children.Add(ttBtn);
                iconSelectStack.Children.Add(classicBtn);
                iconStack.Children.Add(iconSelectStack);
                iconCard.Child = iconStack;
                ContentPanel.Children.Add(iconCard);
                return;
            }

            // ---------- 4. WORKSPACE & SAFETY TAB ----------
            if (_settingsActiveSubTab == "system")
            {
                // The emergency card is built by CreateEmergencyPanicSafetyCard and added whole,
                // so this tab decides only its position: above the workspace card.
                ContentPanel.Children.Add(CreateEmergencyPanicSafetyCard());

                // WORKSPACE CUSTOMIZATION CARD
                var customCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 18, 20, 18), Margin = new Thickness(0, 0, 0, 18) };
                var customStack = new StackPanel();
                var customHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                customHeader.Children.Add(new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "📐 CUSTOMIZE MODE", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                });
                customHeader.Children.Add(new TextBlock { Text = "Workspace Layout & Window Control", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                customStack.Children.Add(customHeader);
                customStack.Children.Add(new TextBlock { Text = "Customize the sidebar navigation dock position, toggle borderless fullscreen, and configure window minimizing behavior.", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 0, 14) });

                // Layout position engine
                var layoutStack = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
                layoutStack.Children.Add(new TextBlock { Text = "Navigation Sidebar Position:", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 8) });
                
                var layoutBtnWrap = new WrapPanel { Orientation = Orientation.Horizontal };
                // Compared case-insensitively. If the value is neither "Left" nor "Right", neither
                // button is highlighted.
                bool isLeft = appSettings.SidebarPosition.Equals("Left", StringComparison.OrdinalIgnoreCase);
                // Equals is called directly on SidebarPosition, so that value must not be null
                // when this tab renders.
                bool isRight = appSettings.SidebarPosition.Equals("Right", StringComparison.OrdinalIgnoreCase);

                var leftCtrlBtn = new Button
                {
                    Content = isLeft ? "✓ ⬅️ Left Sidebar (Standard)" : "⬅️ Left Sidebar (Standard)",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = isLeft ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
                    Foreground = isLeft ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                // The setting is saved before the layout is applied, and the page is rebuilt last
                // so the check mark follows the saved value.
                leftCtrlBtn.Click += async (_, _) =>
                {
                    // The value is written as exactly "Left". The case-insensitive test above also
                    // accepts other casings, so both spellings highlight the same button.
                    appSettings.SidebarPosition = "Left";
                    // The await frees the UI thread while saving. The layout, the notice and the
                    // rebuild run only after SaveAsync completes. If SaveAsync throws, the layout
                    // is not applied and the page is not rebuilt.
                    await appSettings.SaveAsync();
                    ApplyLayoutPosition("Left");
                    ShowNotification("Navigation docked to Left Sidebar.", true);
                    RenderSettings();
                };
                layoutBtnWrap.Children.Add(leftCtrlBtn);

                var rightCtrlBtn = new Button
                {
                    Content = isRight ? "✓ ➡️ Right Sidebar" : "➡️ Right Sidebar",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = isRight ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
                    Foreground = isRight ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                // This is the same sequence as the Left handler, with "Right" as the value.
                rightCtrlBtn.Click += async (_, _) =>
                {
                    appSettings.SidebarPosition = "Right";
                    await appSettings.SaveAsync();
                    ApplyLayoutPosition("Right");
                    ShowNotification("Navigation docked to Right Sidebar.", true);
                    RenderSettings();
                };
                layoutBtnWrap.Children.Add(rightCtrlBtn);

                var resetBtn = new Button
                {
                    Content = "↺ Restore Default Layout",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                // Restore touches only two things: the sidebar position, saved as "Left", and the
                // maximized state. Other settings on this page are left unchanged.
                resetBtn.Click += async (_, _) =>
                {
                    appSettings.SidebarPosition = "Left";
                    await appSettings.SaveAsync();
                    ApplyLayoutPosition("Left");
                    // A reset also leaves the maximized state. ToggleMaximize is called only when
                    // maximized, so a windowed app stays windowed.
                    if (WindowState == WindowState.Maximized) ToggleMaximize();
                    ShowNotification("Default layout and Left Sidebar restored.", true);
                    RenderSettings();
                };
                layoutBtnWrap.Children.Add(resetBtn);

                // Explicit Button to Open Customize Mode & Organize Tabs
                var editModeBtn = new Button
                {
                    Content = "🛠️ Enter Customize Mode (Reorder Tabs & Workspace)",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = (Brush)FindResource("AccentBrush"),
                    Foreground = Brushes.Black,
                    FontWeight = FontWeights.Bold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = "Enter Customize Mode to move tabs around, organize categories, and tune workspace"
                };
                editModeBtn.Click += (_, _) =>
                {
                    // The "tabs" argument is passed to EnterCustomizeMode. This handler does not
                    // rebuild the settings page.
                    EnterCustomizeMode("tabs");
                };
                layoutBtnWrap.Children.Add(editModeBtn);

                layoutStack.Children.Add(layoutBtnWrap);
                customStack.Children.Add(layoutStack);

                // Minimize & FullscreenButtons
                var windowStack = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
                windowStack.Children.Add(new TextBlock { Text = "Window State & Desktop Controls:", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 8) });
                var actionsWrap = new WrapPanel { Orientation = Orientation.Horizontal };

                // The label is chosen from WindowState at render time. The click handler toggles
                // first and then rebuilds, so the new button reads the changed state and shows the
                // opposite label.
                var fsBtn = new Button
                {
                    Content = WindowState == WindowState.Maximized ? "🗗 Restore Windowed Mode" : "🗖 Fullscreen / Maximize",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                fsBtn.Click += (_, _) =>
                {
                    ToggleMaximize();
                    RenderSettings();
                };
                actionsWrap.Children.Add(fsBtn);

                var minBtn = new Button
                {
                    Content = "─ Minimize to Taskbar",
                    Padding = new Thickness(16, 8, 16, 8),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                // Minimizing does not rebuild the page. When the window is restored, it returns to
                // its earlier state, which the fullscreen label already reflects.
                minBtn.Click += (_, _) => WindowState = WindowState.Minimized;
                actionsWrap.Children.Add(minBtn);

                windowStack.Children.Add(actionsWrap);
                windowStack.Children.Add(new TextBlock
                {
                    Text = "✓ Minimize button (─) strictly minimizes to the taskbar. Closing (✕) minimizes to system tray so background low-latency timers and macros stay active.",
                    FontSize = 11,
                    Foreground = (Brush)FindResource("MutedBrush"),
                    Margin = new Thickness(0, 4, 0, 0)
                });
                customStack.Children.Add(windowStack);

                customCard.Child = customStack;
                ContentPanel.Children.Add(customCard);

                // Tweak Cleanup & Deleted Tabs Card
                var cleanupCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 18, 20, 18), Margin = new Thickness(0, 0, 0, 18) };
                var cleanupStack = new StackPanel();
                var cleanupHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
                cleanupHeader.Children.Add(new Border
                {
                    Background = (Brush)FindResource("AccentBadgeBrush"),
                    BorderBrush = (Brush)FindResource("AccentBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "🗑️ VAULT CLEANER", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
                });
                cleanupHeader.Children.Add(new TextBlock { Text = "Unsupported Tweaks & Clutter Cleaner", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                cleanupStack.Children.Add(cleanupHeader);
                cleanupStack.Children.Add(new TextBlock { Text = "Scan your system and automatically clean up tweaks not supported by your current hardware or Windows build (e.g. Desktop tweaks on Laptops, or Windows 11 tweaks on Windows 10). Deleted tweaks are moved into the '🗑️ Deleted Tabs' vault where you can review or restore them anytime.", FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12), LineHeight = 17 });
                
                var cleanupActionsStack = new WrapPanel { Orientation = Orientation.Horizontal };
                
                // The fill and the border use the same red at alpha 40 and 160, about 16 and 63
                // percent opaque. The text is a pale red at full opacity.
                var autoDeleteBtn = new Button
                {
                    Content = "🗑️ Delete All Unsupported Tweaks",
                    Padding = new Thickness(16, 9, 16, 9),
                    Background = new SolidColorBrush(Color.FromArgb(40, 239, 68, 68)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(160, 239, 68, 68)),
                    Foreground = new SolidColorBrush(Color.FromRgb(254, 202, 202)),
                    FontWeight = FontWeights.Bold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // Tweaks contribute their Title and definitions their Name. Each list is filtered
                // to entries whose IsSupported is false, and the two are merged into one list of
                // the titles that DeletedTweaks stores.
                autoDeleteBtn.Click += async (_, _) =>
                {
                    // Titles come from both tweaks and definitions. Distinct here is
                    // case-sensitive, but the check below is not. For example, "Foo" and "foo"
                    // both pass Distinct, but only the first is added.
                    var unsupportedTitles = tweakManager.Tweaks.Where(t => !t.IsSupported).Select(t => t.Title)
                        .Concat(tweakManager.Definitions.Where(d => !d.IsSupported).Select(d => d.Name))
                        .Distinct().ToList();
                    
                    int newlyDeleted = 0;
                    // Example: with unsupported titles A, B and C, and B already in the vault, the
                    // loop adds A and C and the notice reports 2.
                    foreach (var title in unsupportedTitles)
                    {
                        // Any scans the whole vault for each title, so the work grows with the
                        // number of titles times the number of vault entries.
                        if (!appSettings.DeletedTweaks.Any(d => d.Equals(title, StringComparison.OrdinalIgnoreCase)))
                        {
                            appSettings.DeletedTweaks.Add(title);
                            // Only titles not already in the vault are counted, so a second run
                            // right after reports 0.
                            newlyDeleted++;
                        }
                    }
                    // The save runs even when nothing was added, so a run that finds nothing still
                    // writes the settings.
                    await appSettings.SaveAsync();
                    // The navigation is rebuilt after saving so hidden tweaks leave the sidebar
                    // immediately.
                    BuildNavigation();
                    ShowNotification($"🗑️ Cleaned {newlyDeleted} unsupported tweak(s)! Moved to 🗑️ Deleted Tabs -> Deleted Tweaks Vault.", true);
                    // RenderSettings runs last, so the vault count on the Open button, and whether
                    // Restore All appears, follow the updated list.
                    RenderSettings();
                };
                cleanupActionsStack.Children.Add(autoDeleteBtn);

                // The count is read at render time. Both handlers on this card that change
                // DeletedTweaks rebuild the page, which refreshes it.
                var viewVaultBtn = new Button
                {
                    Content = $"📁 Open Deleted Tweaks Vault ({appSettings.DeletedTweaks.Count})",
                    Padding = new Thickness(16, 9, 16, 9),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 11.5,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1)
                };
                viewVaultBtn.Click += async (_, _) =>
                {
                    // This leaves the settings page for the category named by this string, emoji
                    // included.
                    await NavigateToCategoryAsync("🗑️ Deleted Tabs");
                };
                cleanupActionsStack.Children.Add(viewVaultBtn);

                // Restore All is offered only when the vault holds at least one title.
                if (appSettings.DeletedTweaks.Count > 0)
                {
                    var restoreAllBtn = new Button
                    {
                        Content = "↩️ Restore All Tweaks",
                        Padding = new Thickness(16, 9, 16, 9),
                        Background = (Brush)FindResource("AccentBrush"),
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 11.5,
                        Margin = new Thickness(0, 0, 10, 8),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    restoreAllBtn.Click += async (_, _) =>
                    {
                        // The count is captured before Clear, so the notice shows how many were
                        // restored.
                        int count = appSettings.DeletedTweaks.Count;
                        // Clear empties the vault in place. Then, as in the delete path, come the
                        // save, the navigation rebuild, the notice and the page rebuild, in that
                        // order. For example, five titles cleared reports "Restored all 5".
                        appSettings.DeletedTweaks.Clear();
                        await appSettings.SaveAsync();
                        BuildNavigation();
                        ShowNotification($"↩️ Restored all {count} hidden tweak(s).", true);
                        RenderSettings();
                    };
                    cleanupActionsStack.Children.Add(restoreAllBtn);
                }

                cleanupStack.Children.Add(cleanupActionsStack);
                cleanupCard.Child = cleanupStack;
                ContentPanel.Children.Add(cleanupCard);

                // OWNER CODE VAULT CARD (Secure Lock/Unlock System)
                var devCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 18, 20, 18), Margin = new Thickness(0, 0, 0, 18) };
                var devStack = new StackPanel();
                var devHeader = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                devHeader.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(40, 245, 158, 11)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "👑 OWNER VAULT", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)) }
                });
                devHeader.Children.Add(new TextBlock { Text = "Master Tweak Inspector & Developer Console", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                devStack.Children.Add(devHeader);
                // The tweak count is read from tweakManager.Tweaks at render time. It appears in
                // this description and, once unlocked, on the inspector button.
                devStack.Children.Add(new TextBlock { Text = $"Strict developer console to inspect and copy the underlying Windows registry keys, values, and PowerShell execution code for all {tweakManager.Tweaks.Count} optimizations in Planet Tweaks.", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 0, 14) });

                // The isOwnerVaultUnlocked flag selects one of two button sets: a single button
                // that opens the password overlay, or the inspector and lock buttons. Nothing on
                // this page sets the flag to true; this page only shows the overlay.
                if (!isOwnerVaultUnlocked)
                {
                    var lockedButton = new Button
                    {
                        Content = "🔐 Unlock Owner Code Vault (Strict Password Required)",
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Padding = new Thickness(20, 9, 20, 9),
                        Background = (Brush)FindResource("SidebarBrush"),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                        BorderThickness = new Thickness(1.2),
                        Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                        FontWeight = FontWeights.Bold,
                        FontSize = 11.5,
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    lockedButton.Click += (_, _) =>
                    {
                        // Both inputs and the error line are reset before the overlay opens, so
                        // nothing from an earlier attempt remains.
                        OwnerPasswordInput.Clear();
                        OwnerSecretCodeInput.Clear();
                        OwnerAuthErrorText.Visibility = Visibility.Collapsed;
                        OwnerAuthOverlay.Visibility = Visibility.Visible;
                        // Focus is requested after the overlay is made visible, because a
                        // collapsed element cannot take keyboard focus.
                        OwnerPasswordInput.Focus();
                    };
                    devStack.Children.Add(lockedButton);
                }
                else
                {
                    var unlockedStack = new StackPanel { Orientation = Orientation.Horizontal };
                    var openInspectorBtn = new Button
                    {
                        Content = $"👁️ Open Master Tweak Code Inspector ({tweakManager.Tweaks.Count} Tweaks)",
                        Padding = new Thickness(18, 9, 18, 9),
                        Background = (Brush)FindResource("AccentBrush"),
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 11.5,
                        Margin = new Thickness(0, 0, 10, 0),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    // OpenOwnerVaultAsync is awaited inside the handler. The page is not rebuilt
                    // when it returns.
                    openInspectorBtn.Click += async (_, _) => { await OpenOwnerVaultAsync(); };
                    unlockedStack.Children.Add(openInspectorBtn);

                    var lockOwnerBtn = new Button
                    {
                        Content = "🔒 Lock Owner Access",
                        Padding = new Thickness(14, 9, 14, 9),
                        Background = new SolidColorBrush(Color.FromArgb(40, 239, 68, 68)),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                        BorderThickness = new Thickness(1),
                        Foreground = new SolidColorBrush(Color.FromRgb(254, 202, 202)),
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 11.5,
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    lockOwnerBtn.Click += (_, _) =>
                    {
                        // Locking also drops the cached vault text. The rebuild then shows the
                        // locked button again.
                        isOwnerVaultUnlocked = false;
                        cachedVaultAllText = null;
                        ShowNotification("🔒 Owner Code Vault locked and session cleared.", true);
                        RenderSettings();
                    };
                    unlockedStack.Children.Add(lockOwnerBtn);
                    devStack.Children.Add(unlockedStack);
                }
                devCard.Child = devStack;
                ContentPanel.Children.Add(devCard);
                return;
            }

            // ---------- 2. PERFORMANCE ENGINES TAB ----------
            if (_settingsActiveSubTab == "engines")
            {
                // This tab's content is built entirely by RenderPerformanceEngines;
                // nothing else is added here.
                RenderPerformanceEngines();
                return;
            }

            // ---------- 5. CLOUD RELEASES & INFO TAB ----------
            if (_settingsActiveSubTab == "updates")
            {
                var updateCard = new Border { Background = (Brush)FindResource("PanelBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16), Padding = new Thickness(22, 18, 22, 18), Margin = new Thickness(0, 0, 0, 18) };
                var updateStack = new StackPanel();
                // Two columns: the title badge and text take the Star column, and the version
                // badge sits in the Auto column against the right edge.
                var updateHeader = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                updateHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                updateHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var hLeft = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                hLeft.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(40, 167, 139, 250)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(167, 139, 250)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock { Text = "⚡ CLOUD UPDATES", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(167, 139, 250)) }
                });
                hLeft.Children.Add(new TextBlock { Text = "Software Updates & Cloud Synchronization", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center });
                updateHeader.Children.Add(hLeft);

                var versionBadge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(70, 255, 255, 255)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(8, 3, 8, 3),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = $"v{planet_tweaks.Services.AutoUpdateService.CurrentVersionString}",
                        FontSize = 10.5,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("TextPrimaryBrush")
                    }
                };
                Grid.SetColumn(versionBadge, 1);
                updateHeader.Children.Add(versionBadge);

                updateStack.Children.Add(updateHeader);

                updateStack.Children.Add(new TextBlock
                {
                    Text = $"Installed Version: Planet Tweaks v{planet_tweaks.Services.AutoUpdateService.CurrentVersionString}  ·  Cloud Distribution: release-hub.example  ·  Startup Checks Active",
                    FontSize = 11.5,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    Margin = new Thickness(0, 0, 0, 14)
                });

                // The wrap holds four buttons. The two install buttons start collapsed, so only
                // Check and View Notes are visible until a check reports an update.
                var updateControls = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
                
                var checkUpdatesBtn = new Button
                {
                    Content = "⚡ Check for Updates Now",
                    Padding = new Thickness(18, 9, 18, 9),
                    Background = new SolidColorBrush(Color.FromRgb(167, 139, 250)),
                    Foreground = Brushes.Black,
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                // Stays hidden until a check reports an update; the Nova button below works the
                // same way.
                var installUpdateBtn = new Button
                {
                    Content = $"⚡ Update Classic (30 MB)",
                    Padding = new Thickness(18, 9, 18, 9),
                    Background = new SolidColorBrush(Color.FromRgb(34, 197, 94)),
                    Foreground = Brushes.Black,
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Visibility = Visibility.Collapsed
                };

                var installNovaBtn = new Button
                {
                    Content = "🪐 Switch to Planet Nova AI (~1.1 GB)",
                    Padding = new Thickness(18, 9, 18, 9),
                    Background = new SolidColorBrush(Color.FromRgb(139, 92, 246)),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Visibility = Visibility.Collapsed
                };

                // The toggle label and the notes card visibility must stay in step. Every handler
                // below that opens or closes the card also sets this label.
                var toggleNotesBtn = new Button
                {
                    Content = "▼ View Version Patch Notes",
                    Padding = new Thickness(14, 8, 14, 8),
                    Background = (Brush)FindResource("SidebarBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    FontSize = 11.5,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                updateControls.Children.Add(checkUpdatesBtn);
                updateControls.Children.Add(installUpdateBtn);
                updateControls.Children.Add(installNovaBtn);
                updateControls.Children.Add(toggleNotesBtn);
                updateStack.Children.Add(updateControls);

                // Panel: Update Progress & Download Tracker
                var uProgressCard = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(8, 7, 15)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(109, 40, 217)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(16, 14, 16, 14),
                    Margin = new Thickness(0, 6, 0, 12),
                    Visibility = Visibility.Collapsed
                };

                // Contents of the progress card: the message and a large percentage share one row,
                // the bar sits under them, and a sub-line shows byte counts. The card stays
                // collapsed until an install starts.
                var progStack = new StackPanel();
                var progHeaderGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                progHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                progHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var uProgressText = new TextBlock { Text = "Connecting to cloud download mirror...", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
                // The percentage starts at 0%. Only progress reports with a positive total size
                // update it.
                var uProgressPercent = new TextBlock { Text = "0%", FontSize = 20, FontWeight = FontWeights.ExtraBold, Foreground = new SolidColorBrush(Color.FromRgb(167, 139, 250)) };
                Grid.SetColumn(uProgressPercent, 1);

                progHeaderGrid.Children.Add(uProgressText);
                progHeaderGrid.Children.Add(uProgressPercent);

                // HudBar is looked up as a style resource. If it is missing, FindResource throws
                // and the updates tab fails before its card is added.
                var uProgressBar = new System.Windows.Controls.ProgressBar
                {
                    Height = 10,
                    Style = (Style)FindResource("HudBar"),
                    Foreground = new SolidColorBrush(Color.FromRgb(167, 139, 250)),
                    Background = new SolidColorBrush(Color.FromRgb(30, 27, 46)),
                    Margin = new Thickness(0, 0, 0, 6)
                };

                // This sub-line keeps its initial text until a report that carries both sizes
                // arrives.
                var uProgressSub = new TextBlock { Text = "Streaming package to %TEMP%... Installer will launch automatically.", FontSize = 10.5, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)) };

                progStack.Children.Add(progHeaderGrid);
                progStack.Children.Add(uProgressBar);
                progStack.Children.Add(uProgressSub);
                uProgressCard.Child = progStack;
                updateStack.Children.Add(uProgressCard);

                // Patch Notes Container
                var notesCard = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(11, 13, 19)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(38, 42, 60)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(16, 14, 16, 14),
                    Margin = new Thickness(0, 6, 0, 0),
                    Visibility = Visibility.Collapsed
                };

                var notesStack = new StackPanel();
                var notesHeaderGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                notesHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                notesHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The check handler rewrites this title, so the initial text shows only until a
                // check runs.
                var notesTitleText = new TextBlock { Text = $"Planet Tweaks v{planet_tweaks.Services.AutoUpdateService.CurrentVersionString} Release Notes", FontSize = 13.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") };
                notesHeaderGrid.Children.Add(notesTitleText);

                // Shows today's date until a successful check replaces it with the release's
                // published date.
                var notesDateText = new TextBlock { Text = DateTime.Now.ToString("yyyy-MM-dd"), FontSize = 10, Foreground = new SolidColorBrush(Color.FromRgb(167, 139, 250)), FontWeight = FontWeights.SemiBold };
                // The date text is the pill's only child. The handlers below write to
                // notesDateText directly, not through the pill.
                var datePill = new Border { Background = new SolidColorBrush(Color.FromArgb(40, 167, 139, 250)), CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2, 6, 2), Child = notesDateText };
                Grid.SetColumn(datePill, 1);
                notesHeaderGrid.Children.Add(datePill);

                notesStack.Children.Add(notesHeaderGrid);

                // A MaxHeight of 220 caps the notes area, so longer text scrolls instead of
                // stretching the card. Auto shows the scroll bar only when the content overflows.
                var scrollView = new ScrollViewer { MaxHeight = 220, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                // These lines are fixed text separated by newlines. The TextBlock wraps each one,
                // and a LineHeight of 19 spaces them. A successful check replaces this body with
                // the release's own notes.
                var expandedChanges = $"• Dedicated Customize Mode & Tab Organizer: Added glowing '📐 Customize' button at the top of the sidebar, in Settings Section 2, and in Deleted Tabs to easily move tabs ▲ Up and ▼ Down to reorder your sidebar hierarchy.\n" +
                                     "• Interactive Tab Management: Instantly reorder, hide (✕), or restore (↩️) any tab with realtime position badges (#1, #2, #3...) and one-click Reset Default Order.\n" +
                                     "• Expandable Patch Notes: Added dedicated dropdown viewer in Settings and top banner to easily read full release details without crowding.\n" +
                                     "• Double Right-Click Quick Hide: Fast power-user shortcut to hide tabs into the Deleted Tabs Vault.\n" +
                                     "• Auto-Relaunch on Update: Planet Tweaks automatically relaunches in the foreground when updates complete.";

                var notesBody = new TextBlock
                {
                    Text = expandedChanges,
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromRgb(200, 202, 220)),
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 19
                };
                scrollView.Content = notesBody;
                notesStack.Children.Add(scrollView);
                notesCard.Child = notesStack;
                updateStack.Children.Add(notesCard);

                // The toggle reads the card's current visibility and flips it. That lets it work
                // even after the check handler has opened the card and set the label to Hide.
                toggleNotesBtn.Click += (_, _) =>
                {
                    // The null-forgiving ! operators used in these handlers only silence nullable
                    // warnings and have no effect at run time.
                    bool isVisible = notesCard!.Visibility == Visibility.Visible;
                    notesCard.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
                    toggleNotesBtn.Content = isVisible ? "▼ View Version Patch Notes" : "▲ Hide Version Patch Notes";
                };

                // Async checks and installers
                checkUpdatesBtn.Click += async (_, _) =>
                {
                    // The button is disabled first, so a second click cannot start an overlapping
                    // check while this one awaits.
                    checkUpdatesBtn.IsEnabled = false;
                    checkUpdatesBtn.Content = "Cloud check in progress...";
                    // The check reuses the patch-notes card to show its status and opens it.
                    notesTitleText!.Text = "Live App Distribution Check";
                    notesCard!.Visibility = Visibility.Visible;
                    notesBody.Text = "Planet Tweaks is pinging the release-hub.example serverless release matrix...";
                    try
                    {
                        // The handler reads isUpdateAvailable, latestTagName, publishedDate and
                        // releaseNotes from the returned status. A failure can arrive either
                        // inside this status or as an exception caught below.
                        var status = await autoUpdateService.CheckForUpdatesAsync();
                        // Re-enabled before branching, so both outcomes leave the button usable.
                        checkUpdatesBtn.IsEnabled = true;
                        // When an update is found, both install buttons appear, the check button
                        // shows the new tag, and the notes card switches to the release's title,
                        // date and notes. For a tag X, the button reads "⚡ Update Available: vX".
                        if (status.isUpdateAvailable)
                        {
                            installUpdateBtn!.Visibility = Visibility.Visible;
                            installUpdateBtn.Content = "⚡ Update Classic (30 MB)";
                            installNovaBtn!.Visibility = Visibility.Visible;
                            checkUpdatesBtn.Content = $"⚡ Update Available: v{status.latestTagName}";
                            notesTitleText.Text = $"New Release Available: v{status.latestTagName}";
                            // Falls back to today's date when the release has no published date.
                            notesDateText!.Text = status.publishedDate ?? DateTime.Now.ToString("yyyy-MM-dd");
                            // A null releaseNotes is replaced by a fixed bullet line.
                            notesBody.Text = status.releaseNotes ?? "• Numerous latency reductions and system stability fixes.";
                            notesCard.Visibility = Visibility.Visible;
                            toggleNotesBtn!.Content = "▲ Hide Version Patch Notes";
                        }
                        else
                        {
                            checkUpdatesBtn.Content = status.latestTagName == "error" ? "Update Check Failed" : "✓ Up to Date";
                            // A latestTagName of "error" marks a failed check. In that case
                            // releaseNotes carries the failure text shown below.
                            notesTitleText.Text = status.latestTagName == "error" ? "Cloud Connection Failed" : "✓ You Are Up to Date!";
                            notesDateText!.Text = DateTime.Now.ToString("yyyy-MM-dd");
                            notesBody.Text = status.latestTagName == "error" ? $"Could not contact update server:\n{status.releaseNotes}" : $"Victory! Planet Tweaks v{status.latestTagName} is the latest version.";
                            notesCard.Visibility = Visibility.Visible;
                            toggleNotesBtn!.Content = "▲ Hide Version Patch Notes";
                            // The second argument is true when the check did not fail and false
                            // when it did. The install failures further down also pass false.
                            ShowNotification(status.latestTagName == "error" ? "Update check failed." : "You are running the latest version!", status.latestTagName != "error");
                        }
                    }
                    catch (Exception ex)
                    {
                        // This exception path resembles the "error" status, but it shows
                        // ex.Message in the body and leaves the date pill as it was.
                        checkUpdatesBtn.IsEnabled = true;
                        checkUpdatesBtn.Content = "Update Check Failed";
                        notesTitleText.Text = "Error contacting cloud";
                        notesBody.Text = ex.Message;
                        notesCard.Visibility = Visibility.Visible;
                        toggleNotesBtn!.Content = "▲ Hide Version Patch Notes";
                    }
                };

                installUpdateBtn.Click += async (_, _) =>
                {
                    // Both buttons are disabled and the install choices hidden, so a second
                    // download cannot start from this page while one runs.
                    checkUpdatesBtn.IsEnabled = false;
                    installUpdateBtn.IsEnabled = false;
                    installUpdateBtn.Visibility = Visibility.Collapsed;
                    installNovaBtn!.Visibility = Visibility.Collapsed;
                    uProgressCard!.Visibility = Visibility.Visible;
                    // The bar stays indeterminate until the first report with a known total,
                    // because before that there is no percentage to show.
                    uProgressBar!.IsIndeterminate = true;
                    uProgressText!.Text = "Streaming update payload...";
                    // The notes card is collapsed and the toggle label set back to View, which
                    // keeps the label and the card in step.
                    notesCard!.Visibility = Visibility.Collapsed;
                    toggleNotesBtn!.Content = "▼ View Version Patch Notes";

                    try
                    {
                        // The URL is the configured UpdateServerUrl with every trailing slash
                        // removed, then /download/latest.exe. A base ending in /api/ therefore
                        // gives /api/download/latest.exe, with no double slash.
                        await autoUpdateService.DownloadAndInstallAsync($"{appSettings.UpdateServerUrl.TrimEnd('/')}/download/latest.exe", new Progress<AutoUpdateDownloadProgress>(p =>
                        {
                            // Invoke runs the label and bar updates on the window's dispatcher,
                            // whichever thread reports progress.
                            uProgressCard.Dispatcher.Invoke(() =>
                            {
                                // The message updates on every report, even one that carries no
                                // sizes.
                                uProgressText!.Text = p.Message;
                                // The bar stays indeterminate until a positive total size is
                                // known, so MB figures are never computed against a zero total.
                                if (p.BytesReceived.HasValue && p.TotalBytes.HasValue && p.TotalBytes.Value > 0)
                                {
                                    uProgressBar!.IsIndeterminate = false;
                                    // ProgressPercentage can be null. In that case the bar, the
                                    // sub-line and the big label all use 0.
                                    uProgressBar!.Value = p.ProgressPercentage ?? 0;
                                    // 1048576 is 1024 × 1024. For example, 31457280 bytes shows as
                                    // 30.0 MB.
                                    double mb = p.BytesReceived.Value / 1048576.0;
                                    double totalMb = p.TotalBytes.Value / 1048576.0;
                                    // F1 gives one decimal place. For example, 15728640 of
                                    // 31457280 bytes reads "Downloaded 15.0 MB of 30.0 MB".
                                    uProgressSub!.Text = $"Downloaded {mb:F1} MB of {totalMb:F1} MB ({p.ProgressPercentage ?? 0}%)";
                                    uProgressPercent!.Text = $"{p.ProgressPercentage ?? 0}%";
                                }
                            });
                        }));
                    }
                    catch (Exception ex)
                    {
                        // The controls are restored through Invoke on the window's dispatcher,
                        // just like the progress updates.
                        uProgressCard.Dispatcher.Invoke(() =>
                        {
                            // The card is hidden but not reset. The percentage and the byte line
                            // keep their last values until a report in the next attempt replaces
                            // them.
                            uProgressCard.Visibility = Visibility.Collapsed;
                            // The choices come back so the check or the install can be retried.
                            checkUpdatesBtn.IsEnabled = true;
                            installUpdateBtn.IsEnabled = true;
                            installUpdateBtn.Visibility = Visibility.Visible;
                            installNovaBtn.Visibility = Visibility.Visible;
                            ShowNotification($"Classic update failed: {ex.Message}", false);
                        });
                    }
                };

                // Same disabling and progress sequence as the classic install, with its own
                // starting message.
                installNovaBtn.Click += async (_, _) =>
                {
                    checkUpdatesBtn.IsEnabled = false;
                    installUpdateBtn.IsEnabled = false;
                    installUpdateBtn.Visibility = Visibility.Collapsed;
                    installNovaBtn.Visibility = Visibility.Collapsed;
                    uProgressCard!.Visibility = Visibility.Visible;
                    uProgressBar!.IsIndeterminate = true;
                    uProgressText!.Text = "Streaming Planet Nova AI (~1.1 GB)...";
                    notesCard!.Visibility = Visibility.Collapsed;
                    toggleNotesBtn!.Content = "▼ View Version Patch Notes";

                    try
                    {
                        // Same flow as the classic install above, with a different package URL and
                        // progress text.
                        await autoUpdateService.DownloadAndInstallAsync($"{appSettings.UpdateServerUrl.TrimEnd('/')}/download/nova.exe", new Progress<AutoUpdateDownloadProgress>(p =>
                        {
                            uProgressCard.Dispatcher.Invoke(() =>
                            {
                                uProgressText!.Text = p.Message;
                                // Same positive-total guard as the classic handler: a report whose
                                // TotalBytes is 0 or null updates only the message.
                                if (p.BytesReceived.HasValue && p.TotalBytes.HasValue && p.TotalBytes.Value > 0)
                                {
                                    uProgressBar!.IsIndeterminate = false;
                                    uProgressBar!.Value = p.ProgressPercentage ?? 0;
                                    double mb = p.BytesReceived.Value / 1048576.0;
                                    double totalMb = p.TotalBytes.Value / 1048576.0;
                                    uProgressSub!.Text = $"Downloaded {mb:F1} MB of {totalMb:F1} MB ({p.ProgressPercentage ?? 0}%)";
                                    uProgressPercent!.Text = $"{p.ProgressPercentage ?? 0}%";
                                }
                            });
                        }));
                    }
                    catch (Exception ex)
                    {
                        uProgressCard.Dispatcher.Invoke(() =>
                        {
                            uProgressCard.Visibility = Visibility.Collapsed;
                            // The choices come back so the check or the install can be retried.
                            checkUpdatesBtn.IsEnabled = true;
                            installUpdateBtn.IsEnabled = true;
                            installUpdateBtn.Visibility = Visibility.Visible;
                            installNovaBtn.Visibility = Visibility.Visible;
                            // The failure notice names Nova, so the two install paths can be told
                            // apart in the notice.
                            ShowNotification($"Nova update failed: {ex.Message}", false);
                        });
                    }
                };

                updateCard.Child = updateStack;
                ContentPanel.Children.Add(updateCard);
                return;
            }
        }
    }
}
