/*
 * Builds the AI Studio settings page entirely in code and returns it as one scrollable element.
 * The page reads the current persona, model tier, reasoning speed and instructions from
 * appSettings. It writes them back by two different routes. Picking a tone button, or typing in
 * the custom persona box, saves right away through SaveAsync. The model-tier and speed cards only
 * change local variables captured by their click handlers, and those variables, like the name,
 * avatar and instruction fields, reach appSettings only when the Save button copies every field
 * and saves them together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds a new tree of controls on every call and keeps no references to it in fields, so each
    /// call starts from whatever appSettings holds at that moment. All selection state lives in
    /// locals captured by the event handlers below. Every FindResource call throws if its brush key
    /// is missing from the resource scope, so this method depends on PanelBrush, CardBorderBrush,
    /// TextPrimaryBrush, TextSecondaryBrush and AccentBrush being defined.
    /// </summary>
    private UIElement RenderAiStudioView()
    {
        // Horizontal scrolling is disabled so the content is held to the viewer's width. Without
        // that, the TextWrapping.Wrap text blocks and text boxes would grow sideways instead of
        // wrapping.
        var outerScroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        // Every card is added to this stack in order, so the order of the Add calls below sets the
        // vertical layout of the page.
        var mainStack = new StackPanel();

        // Cards share one look: a rounded border with a 14-pixel bottom margin that spaces each
        // card from the next.
        var titleCard = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // The title stack holds a heading and a wrapped description and has no inputs or handlers.
        var titleStack = new StackPanel();
        titleStack.Children.Add(new TextBlock
        {
            Text = "⚙️ Planet Agent Studio & Custom Persona Rules",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = "Configure your AI's custom identity, speech persona, and behavioral instructions. Enterprise Zero-Damage Safety Guardrails remain permanently enforced to protect Windows kernel files, anti-cheat, and system stability.",
            FontSize = 12,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
        titleCard.Child = titleStack;
        mainStack.Children.Add(titleCard);

        // The identity card groups the name and avatar inputs, the tone buttons and the custom
        // persona box that the tone buttons show and hide.
        var identityCard = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Children are added in display order: heading, name/avatar grid, tone label, tone
        // buttons, then the persona box.
        var identityStack = new StackPanel();
        identityStack.Children.Add(new TextBlock
        {
            Text = "Agent Identity & Speech Tone",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 12)
        });

        // The star-width first column gives the name box all space left after the fixed 140-pixel
        // avatar column. On a 600-pixel-wide grid the name column gets 460.
        var compactGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        compactGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        compactGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });

        // The 12-pixel right margin is the gap between the name box and the avatar box, since the
        // grid itself has no column spacing.
        var nameStack = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
        nameStack.Children.Add(new TextBlock
        {
            Text = "AI Agent Name:",
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });
        // A null, empty or whitespace-only stored name shows "Planet Nova" instead. Nothing is
        // saved until the Save button runs, so the stored value stays blank until then.
        var nameInput = new TextBox
        {
            Text = string.IsNullOrWhiteSpace(appSettings.CustomAiAgentName) ? "Planet Nova" : appSettings.CustomAiAgentName,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 0, 0, 0)),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            Padding = new Thickness(10, 8, 10, 8),
            FontSize = 13
        };
        nameStack.Children.Add(nameInput);

        Grid.SetColumn(nameStack, 0);
        compactGrid.Children.Add(nameStack);

        var avatarStack = new StackPanel();
        avatarStack.Children.Add(new TextBlock
        {
            Text = "Avatar Emoji:",
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });
        // Uses the same fallback rule as the name: whitespace or null shows the default emoji, but
        // nothing is written back here.
        var avatarInput = new TextBox
        {
            Text = string.IsNullOrWhiteSpace(appSettings.CustomAiAvatarEmoji) ? "🪐" : appSettings.CustomAiAvatarEmoji,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 0, 0, 0)),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            Padding = new Thickness(10, 8, 10, 8),
            FontSize = 13
        };
        avatarStack.Children.Add(avatarInput);
        Grid.SetColumn(avatarStack, 1);
        compactGrid.Children.Add(avatarStack);

        identityStack.Children.Add(compactGrid);

        identityStack.Children.Add(new TextBlock
        {
            Text = "Select Speech Tone / Personality:",
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 6)
        });

        // Each tuple pairs the value stored in CustomAiTone with the label shown on its button.
        // Only the first element is ever compared or persisted.
        var tones = new[]
        {
            ("Esports Coach", "🏆 Esports Coach"),
            ("Aggressive / Savage Tech Bro", "🔥 Aggressive Tech Bro"),
            ("Elite Windows Kernel Engineer", "⚡ Kernel Engineer"),
            ("Chill Gamer", "🎮 Chill Gamer"),
            ("Custom Persona", "🎨 Custom Persona")
        };
        // This local is captured and reassigned by the tone click handlers, and the Save handler
        // reads it later. It is the single source of the selected tone for this page.
        var currentTone = string.IsNullOrWhiteSpace(appSettings.CustomAiTone) ? "Esports Coach" : appSettings.CustomAiTone;

        var btnWrap = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };

        // Starts visible only when the current tone equals "Custom Persona", ignoring case. The
        // tone click handler toggles it with the same test.
        var customPersonaBox = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 10),
            Visibility = currentTone.Equals("Custom Persona", StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed
        };
        customPersonaBox.Children.Add(new TextBlock
        {
            Text = "🎨 Custom Persona Definition (Active when 'Custom Persona' is selected):",
            FontSize = 11.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 4)
        });
        // Text is empty rather than null when nothing is stored, so the TextChanged handler below
        // never sees a null Text.
        var customPersonaInput = new TextBox
        {
            Text = appSettings.CustomAiPersonaText ?? string.Empty,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 0, 0, 0)),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            CaretBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            Padding = new Thickness(10, 8, 10, 8),
            FontSize = 12,
            MinHeight = 44,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            IsReadOnly = false
        };
        // Saves on every text change, including each keystroke, without trimming. Because each
        // handler awaits its own SaveAsync, several saves can be in flight at once while typing.
        // The Save button later writes a trimmed copy of the same text.
        customPersonaInput.TextChanged += async (_, _) =>
        {
            appSettings.CustomAiPersonaText = customPersonaInput.Text;
            await appSettings.SaveAsync();
        };
        customPersonaBox.Children.Add(customPersonaInput);

        // The list is filled inside the loop after each handler is attached. The handlers read it
        // only when clicked, and by then the loop has finished, so every button is in the list.
        var toneButtons = new List<(string Id, Button Button)>();
        foreach (var (id, label) in tones)
        {
            // The first match ignores case. A stored "esports coach" therefore highlights the
            // Esports Coach button while currentTone keeps the stored casing. If the stored tone
            // matches no id, no button is highlighted.
            var isSelected = currentTone.Equals(id, StringComparison.OrdinalIgnoreCase);
            var btn = new Button
            {
                Content = label,
                Background = isSelected ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("PanelBrush"),
                Foreground = isSelected ? Brushes.Black : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                BorderBrush = isSelected ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(14, 6, 14, 6),
                Margin = new Thickness(0, 0, 8, 8),
                FontSize = 11,
                FontWeight = isSelected ? FontWeights.Bold : FontWeights.Normal,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // The foreach iteration variable id is new on each pass, so each handler captures its
            // own tone id rather than the last one in the array.
            btn.Click += async (_, _) =>
            {
                currentTone = id;
                // The tone is written to appSettings and saved straight away, unlike the model and
                // speed choices, which wait for the Save button.
                appSettings.CustomAiTone = id;
                customPersonaBox.Visibility = currentTone.Equals("Custom Persona", StringComparison.OrdinalIgnoreCase)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                // The restyle loop runs after the save completes. Until then the buttons keep
                // their old highlight.
                await appSettings.SaveAsync();

                foreach (var (toneId, toneBtn) in toneButtons)
                {
                    // An exact ordinal comparison is enough here because currentTone was just set
                    // to one of the ids from the same array.
                    var isSel = toneId == currentTone;
                    toneBtn.Background = isSel ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("PanelBrush");
                    toneBtn.Foreground = isSel ? Brushes.Black : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush");
                    toneBtn.BorderBrush = isSel ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("CardBorderBrush");
                    toneBtn.FontWeight = isSel ? FontWeights.Bold : FontWeights.Normal;
                }
            };

            // The id is stored next to its button so the click handler can restyle every button
            // without looking anything up by label.
            toneButtons.Add((id, btn));
            btnWrap.Children.Add(btn);
        }
        identityStack.Children.Add(btnWrap);
        identityStack.Children.Add(customPersonaBox);
        identityCard.Child = identityStack;
        mainStack.Children.Add(identityCard);

        // ── MODEL TIERS PANEL (GIANT CLICKABLE RADIO CARDS) ──
        var modelTiersCard = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Each model option becomes a clickable Border acting as a radio choice. The stack holds a
        // heading, a description and the list of option cards.
        var modelTiersStack = new StackPanel();
        modelTiersStack.Children.Add(new TextBlock
        {
            Text = "🪐 AI Model Architecture & Engine Tier",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });
        modelTiersStack.Children.Add(new TextBlock
        {
            Text = "Select your default neural engine. Planet Nova Flash Ultra Turbo delivers real-time sub-second responses and zero latency.",
            FontSize = 11,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 10),
            TextWrapping = TextWrapping.Wrap
        });

        // Each tuple is the stored tier id, the bold title and the subtitle. Only the tier id is
        // compared or saved.
        var modelOptions = new[]
        {
            ("Planet Nova Flash Ultra Turbo", "🪐 Planet Nova Flash Ultra Turbo", "⚡ Ultra-fast real-time response, sub-second execution, 0 latency gaming copilot"),
            ("Planet Nova Pro Deep Thinker", "🧠 Planet Nova Pro Deep Thinker", "🔬 Multi-pass kernel diagnostics, DPC latency & hardware register deep audit"),
            ("Planet Nova Local Heuristic Extreme", "🛡️ Planet Nova Local Heuristic Extreme", "🔌 100% offline local engine, zero internet required, instant micro-execution")
        };
        // Falls back to the first option's id when the stored tier is null or whitespace. If the
        // stored tier matches no option, no card is highlighted, but the value is kept and written
        // back on Save unless a card is clicked.
        var currentSelectedModel = string.IsNullOrWhiteSpace(appSettings.NovaModelTier) ? "Planet Nova Flash Ultra Turbo" : appSettings.NovaModelTier;

        var modelStack = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
        // Holds each card with its id and its title block so a click can restyle every card,
        // including the title colour, in one pass.
        var modelButtons = new List<(string Tier, Border Border, TextBlock Title, TextBlock Sub)>();

        foreach (var (tierId, title, sub) in modelOptions)
        {
            // Initial highlighting ignores case, like the tone buttons. The click handler compares
            // exactly, which works because it assigns an id from this array.
            var isSelected = currentSelectedModel.Equals(tierId, StringComparison.OrdinalIgnoreCase);

            // Selected cards get a translucent tinted fill, the accent border and a 1.5-pixel
            // border. Unselected cards get a faint dark fill and a 1-pixel border.
            var modelOuter = new Border
            {
                Background = isSelected
                    ? new SolidColorBrush(Color.FromArgb(40, 56, 189, 248))
                    : new SolidColorBrush(Color.FromArgb(30, 0, 0, 0)),
                BorderBrush = isSelected ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(isSelected ? 1.5 : 1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var modelInner = new StackPanel();
            var titleBlock = new TextBlock
            {
                Text = title,
                FontSize = 12.5,
                FontWeight = FontWeights.Bold,
                Foreground = isSelected ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            };
            var subBlock = new TextBlock
            {
                Text = sub,
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 0)
            };
            modelInner.Children.Add(titleBlock);
            modelInner.Children.Add(subBlock);
            modelOuter.Child = modelInner;

            // MouseDown only changes the captured local and the styling. appSettings.NovaModelTier
            // is unchanged until the Save button copies currentSelectedModel into it.
            modelOuter.MouseDown += (_, _) =>
            {
                currentSelectedModel = tierId;
                foreach (var (mId, mBorder, mTitle, mSub) in modelButtons)
                {
                    var isSel = mId == currentSelectedModel;
                    // Every click builds new brushes for every card. Only the selected one gets
                    // the tinted fill, and the others revert to the faint dark fill.
                    mBorder.Background = isSel ? new SolidColorBrush(Color.FromArgb(40, 56, 189, 248)) : new SolidColorBrush(Color.FromArgb(30, 0, 0, 0));
                    mBorder.BorderBrush = isSel ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("CardBorderBrush");
                    mBorder.BorderThickness = new Thickness(isSel ? 1.5 : 1);
                    mTitle.Foreground = isSel ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush");
                }
            };

            // Added after its handler is attached, so every card is in the list by the time any
            // card can be clicked.
            modelButtons.Add((tierId, modelOuter, titleBlock, subBlock));
            modelStack.Children.Add(modelOuter);
        }
        modelTiersStack.Children.Add(modelStack);
        modelTiersCard.Child = modelTiersStack;
        mainStack.Children.Add(modelTiersCard);

        // ── COGNITIVE SPEED PANEL (GIANT CLICKABLE RADIO CARDS) ──
        var speedCard = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // The speed panel repeats the model-tier radio-card pattern with a purple highlight
        // instead of the accent brush.
        var speedStack = new StackPanel();
        speedStack.Children.Add(new TextBlock
        {
            Text = "⚡ Cognitive Speed & Thinking Depth",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });
        speedStack.Children.Add(new TextBlock
        {
            Text = "Switch between ultra-fast immediate execution or deep thinking analysis to find the absolute highest-impact tweaks.",
            FontSize = 11,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 10),
            TextWrapping = TextWrapping.Wrap
        });

        // As with the models, the first element of each triple is the id that is saved, and the
        // rest is display text.
        var speedOptions = new[]
        {
            ("Turbo Blitz", "⚡ Turbo Blitz (Fast)", "Sub-second response, immediate action, quick cache & process optimization with 0 delay"),
            ("Balanced Pro", "⚖️ Balanced Pro (Medium)", "Optimal balance between fast answering speed and diagnostic accuracy"),
            ("Deep Thinking Ultra", "🧠 Deep Thinking Ultra (Deepest Analysis)", "Multi-pass cognitive reasoning: traces interrupt topology, cross-references DPC latencies, and verifies zero-stutter safety before recommending tweaks")
        };
        // A blank stored speed defaults to "Deep Thinking Ultra", the last option, unlike the
        // model default, which is the first option.
        var currentSelectedSpeed = string.IsNullOrWhiteSpace(appSettings.AiReasoningSpeed) ? "Deep Thinking Ultra" : appSettings.AiReasoningSpeed;

        var speedButtons = new List<(string SpeedId, Border Border, TextBlock Title, TextBlock Sub)>();
        var speedStackInner = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };

        foreach (var (speedId, title, sub) in speedOptions)
        {
            // Matching is a case-sensitive substring test rather than equality. A stored "Turbo
            // Blitz (Fast)" highlights Turbo Blitz, and any stored value containing "Deep", such
            // as "Deep Thinking", highlights Deep Thinking Ultra. A stored value that contains
            // none of the ids and no "Deep" highlights nothing.
            var isSelected = currentSelectedSpeed.Contains(speedId) || (speedId.Contains("Deep") && currentSelectedSpeed.Contains("Deep"));

            // The purple selected border and title colour are built inline from ARGB values here
            // instead of being read from resources. The click handler rebuilds the same values.
            var speedOuter = new Border
            {
                Background = isSelected
                    ? new SolidColorBrush(Color.FromArgb(40, 168, 85, 247))
                    : new SolidColorBrush(Color.FromArgb(30, 0, 0, 0)),
                BorderBrush = isSelected ? new SolidColorBrush(Color.FromArgb(255, 192, 132, 252)) : (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(isSelected ? 1.5 : 1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var speedInner = new StackPanel();
            var titleBlock = new TextBlock
            {
                Text = title,
                FontSize = 12.5,
                FontWeight = FontWeights.Bold,
                Foreground = isSelected ? new SolidColorBrush(Color.FromArgb(255, 192, 132, 252)) : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
            };
            var subBlock = new TextBlock
            {
                Text = sub,
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 0)
            };
            speedInner.Children.Add(titleBlock);
            speedInner.Children.Add(subBlock);
            speedOuter.Child = speedInner;

            // Clicking replaces the captured value with the exact option id. From then on, exact
            // equality in the loop picks the one highlighted card, and Save writes that id instead
            // of the originally stored text.
            speedOuter.MouseDown += (_, _) =>
            {
                currentSelectedSpeed = speedId;
                foreach (var (sId, sBorder, sTitle, sSub) in speedButtons)
                {
                    var isSel = sId == currentSelectedSpeed;
                    sBorder.Background = isSel ? new SolidColorBrush(Color.FromArgb(40, 168, 85, 247)) : new SolidColorBrush(Color.FromArgb(30, 0, 0, 0));
                    sBorder.BorderBrush = isSel ? new SolidColorBrush(Color.FromArgb(255, 192, 132, 252)) : (System.Windows.Media.Brush)FindResource("CardBorderBrush");
                    sBorder.BorderThickness = new Thickness(isSel ? 1.5 : 1);
                    sTitle.Foreground = isSel ? new SolidColorBrush(Color.FromArgb(255, 192, 132, 252)) : (System.Windows.Media.Brush)FindResource("TextPrimaryBrush");
                }
            };

            // Stored with its id and title block so the click handler can restyle all three cards.
            speedButtons.Add((speedId, speedOuter, titleBlock, subBlock));
            speedStackInner.Children.Add(speedOuter);
        }
        speedStack.Children.Add(speedStackInner);
        speedCard.Child = speedStack;
        mainStack.Children.Add(speedCard);

        var customRulesCard = new Border
        {
            Background = (System.Windows.Media.Brush)FindResource("PanelBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // The instructions card has one multi-line text box and no handler of its own. Its text is
        // read only by the Save handler.
        var rulesStack = new StackPanel();
        rulesStack.Children.Add(new TextBlock
        {
            Text = "Custom Agent Instructions & Behavioral Rules",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });
        rulesStack.Children.Add(new TextBlock
        {
            Text = "Give your AI custom rules on how to speak, respond, and prioritize recommendations. For example: \"Talk like a competitive Fortnite pro\", \"Keep answers under 2 sentences\", or \"Always explain the input delay impact\".",
            FontSize = 11,
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 8),
            TextWrapping = TextWrapping.Wrap
        });

        // AcceptsReturn lets Enter insert new lines instead of being passed on. MinHeight with
        // vertical scrolling keeps long instructions inside the box.
        var instructionsInput = new TextBox
        {
            Text = appSettings.CustomAiInstructions ?? string.Empty,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 0, 0, 0)),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            CaretBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("CardBorderBrush"),
            Padding = new Thickness(12, 10, 12, 10),
            FontSize = 12,
            MinHeight = 110,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        rulesStack.Children.Add(instructionsInput);
        customRulesCard.Child = rulesStack;
        mainStack.Children.Add(customRulesCard);

        // The safety card uses fixed green ARGB brushes rather than theme resources, so it keeps
        // the same colours under any resource set.
        var safetyCard = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(25, 34, 197, 94)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(120, 34, 197, 94)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 16)
        };
        var safetyStack = new StackPanel();
        // A horizontal stack holds the single title block.
        var safetyTitleRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        safetyTitleRow.Children.Add(new TextBlock
        {
            Text = "🛡️ Active Zero-Damage Safety Guardrails (Locked in Firmware)",
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(74, 222, 128))
        });
        safetyStack.Children.Add(safetyTitleRow);

        // These lines are display text only. This method builds text blocks from them and does not
        // read, check or apply them anywhere else.
        var guardRows = new[]
        {
            "• Core Kernel Files Immutable: ntoskrnl.exe, hal.dll, bootmgr, System32, SysWOW64, WinSxS, and .sys drivers can never be modified or deleted.",
            "• Anti-Cheat Protected: Vanguard (vgc), EasyAntiCheat, BattlEye, and FACEIT cannot be killed or suspended under any circumstances.",
            "• Bad Tweaks Blocked: ACPI timer stripping, BCD clock skew (useplatformclock/tscsyncpolicy), and keyboard repeating loops are permanently denied.",
            "• Destructive Commands Intercepted: Format-Volume, diskpart, partition wipes, and root Windows deletions are hard-blocked by SafetyPolicy."
        };
        // One wrapped text block per line, each with a 2-pixel margin above and below for spacing.
        foreach (var guard in guardRows)
        {
            safetyStack.Children.Add(new TextBlock
            {
                Text = guard,
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 2, 0, 2),
                TextWrapping = TextWrapping.Wrap
            });
        }
        safetyCard.Child = safetyStack;
        mainStack.Children.Add(safetyCard);

        // The button is left-aligned so it keeps its padded size instead of stretching across the
        // page width.
        var aiStudioSaveBtn = new Button
        {
            Content = "💾 Save & Apply Agent Persona",
            Background = (System.Windows.Media.Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 13,
            Padding = new Thickness(24, 10, 24, 10),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Every field on the page is copied into appSettings before one SaveAsync. This is the
        // only place where name, avatar, model tier, speed and instructions are persisted.
        aiStudioSaveBtn.Click += async (_, _) =>
        {
            // Trimming means an all-whitespace name is saved as an empty string. The next render
            // then shows the "Planet Nova" fallback, but the notification below shows the empty
            // value.
            appSettings.CustomAiAgentName = nameInput.Text.Trim();
            appSettings.CustomAiAvatarEmoji = avatarInput.Text.Trim();
            // Writes the captured tone, which is already saved if a tone button was clicked. If
            // none was clicked, this writes back the value read at render time, blank defaults
            // included, so a blank tone is saved as "Esports Coach".
            appSettings.CustomAiTone = currentTone;
            // This overwrites the untrimmed text saved by the TextChanged handler with its trimmed
            // form. The text is saved even when another tone is active.
            appSettings.CustomAiPersonaText = customPersonaInput.Text.Trim();
            // Unless a card was clicked, these write back the values read at render time. A blank
            // tier or speed is therefore saved as its default, and an unmatched stored value is
            // kept.
            appSettings.NovaModelTier = currentSelectedModel;
            appSettings.AiReasoningSpeed = currentSelectedSpeed;
            appSettings.CustomAiInstructions = instructionsInput.Text.Trim();
            await appSettings.SaveAsync();
            // The message is built from the values just assigned, so it reflects what was saved,
            // such as "Updated Nova (Planet Nova Pro Deep Thinker - Balanced Pro) …".
            ShowNotification($"Updated {appSettings.CustomAiAgentName} ({appSettings.NovaModelTier} - {appSettings.AiReasoningSpeed}) persona & rules!", success: true);
            // Runs only after SaveAsync has completed and the notification has been requested, so
            // RenderAiAssistantAsync sees the updated appSettings.
            await RenderAiAssistantAsync();
        };
        mainStack.Children.Add(aiStudioSaveBtn);

        // The whole stack becomes the scroll viewer's single child, and the viewer is the element
        // the caller receives.
        outerScroll.Content = mainStack;
        return outerScroll;
    }
}
