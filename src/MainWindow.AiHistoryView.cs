using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the saved-conversations view afresh on every call. Each action (new chat, resume,
        /// delete, clear) ends by awaiting RenderAiAssistantAsync, so the list and count always
        /// come from a new LoadSessions read rather than being patched in place.
        /// </summary>
        private UIElement RenderAiHistoryView()
        {
            var container = new StackPanel();

            var sectionCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 14)
            };

            var headerGrid = new Grid();
            // Star width on column 0 lets the title text take the leftover space, while column 1
            // (Auto) holds the buttons at their natural width on the right. Each session card
            // below uses the same two-column layout.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var leftStack = new StackPanel();
            // Sessions are loaded once. The same list drives the header count and the body below,
            // so the two always agree within a single render.
            var sessions = AiChatHistoryService.LoadSessions(appSettings);
            leftStack.Children.Add(new TextBlock
            {
                Text = $"📜 Saved Conversation History ({sessions.Count})",
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush")
            });
            leftStack.Children.Add(new TextBlock
            {
                Text = "Review past AI diagnostics, optimization reports, and resume previous chats seamlessly.",
                FontSize = 12,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 0)
            });
            Grid.SetColumn(leftStack, 0);
            headerGrid.Children.Add(leftStack);

            var actionsPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var newChatBtn = new Button
            {
                Content = "+ Start New Chat",
                Background = (Brush)FindResource("AccentBrush"),
                Foreground = Brushes.Black,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Padding = new Thickness(14, 7, 14, 7),
                Margin = new Thickness(0, 0, 8, 0),
                Cursor = Cursors.Hand
            };
            // Resets the agent's current conversation before switching to the Terminal sub-tab, so
            // the next render starts blank. Saved sessions are not touched here.
            newChatBtn.Click += async (_, _) =>
            {
                geminiAgent.ResetConversation();
                pendingToolApproval = null;
                activeAiSubTab = "Terminal";
                ShowNotification("Started a fresh conversation session.");
                await RenderAiAssistantAsync();
            };
            actionsPanel.Children.Add(newChatBtn);

            var clearHistoryBtn = new Button
            {
                Content = "🗑️ Clear All History",
                Background = Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 248, 113, 113)),
                BorderThickness = new Thickness(1),
                FontSize = 12,
                Padding = new Thickness(14, 7, 14, 7),
                Cursor = Cursors.Hand
            };
            clearHistoryBtn.Click += async (_, _) =>
            {
                // Asks for confirmation because this removes every saved session. Only an explicit
                // Yes continues; No or closing the dialog does nothing.
                var confirm = MessageBox.Show("Are you sure you want to delete all saved chat history?", "Clear History", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (confirm == MessageBoxResult.Yes)
                {
                    // The clear is awaited before the re-render, so the refreshed view reads the
                    // emptied store and shows the empty-state card.
                    await AiChatHistoryService.ClearAllSessionsAsync(appSettings);
                    ShowNotification("All conversation history cleared.");
                    await RenderAiAssistantAsync();
                }
            };
            actionsPanel.Children.Add(clearHistoryBtn);

            Grid.SetColumn(actionsPanel, 1);
            headerGrid.Children.Add(actionsPanel);

            sectionCard.Child = headerGrid;
            container.Children.Add(sectionCard);

            // With no sessions, an empty-state card is shown in place of the list. Its button only
            // switches to the Terminal; unlike "Start New Chat", it does not reset the agent.
            if (sessions.Count == 0)
            {
                var emptyCard = new Border
                {
                    Background = (Brush)FindResource("PanelBrush"),
                    BorderBrush = (Brush)FindResource("CardBorderBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(36, 40, 36, 40),
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };

                var emptyStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                emptyStack.Children.Add(new TextBlock { Text = "🪐", FontSize = 38, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 10) });
                emptyStack.Children.Add(new TextBlock { Text = "No Saved Conversations Found", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), HorizontalAlignment = HorizontalAlignment.Center });
                emptyStack.Children.Add(new TextBlock { Text = "When you talk to Planet AI in the Terminal tab, all messages and optimization actions are automatically preserved here.", FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 6, 0, 16), HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap });

                var startBtn = new Button
                {
                    Content = "Open Nova Terminal",
                    Background = (Brush)FindResource("AccentBrush"),
                    Foreground = Brushes.Black,
                    FontWeight = FontWeights.Bold,
                    Padding = new Thickness(20, 8, 20, 8),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Cursor = Cursors.Hand
                };
                startBtn.Click += async (_, _) =>
                {
                    activeAiSubTab = "Terminal";
                    await RenderAiAssistantAsync();
                };
                emptyStack.Children.Add(startBtn);

                emptyCard.Child = emptyStack;
                container.Children.Add(emptyCard);
            }
            else
            {
                // MaxHeight 650 makes a long history scroll inside this box instead of stretching
                // the page. The scroll bar appears only when the cards overflow.
                var scrollContainer = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MaxHeight = 650
                };
                var sessionsStack = new StackPanel();

                foreach (var session in sessions)
                {
                    var sessionCard = new Border
                    {
                        Background = (Brush)FindResource("PanelBrush"),
                        BorderBrush = (Brush)FindResource("CardBorderBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(12),
                        Padding = new Thickness(18, 14, 18, 14),
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    var sessionGrid = new Grid();
                    sessionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    sessionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var infoStack = new StackPanel();
                    infoStack.Children.Add(new TextBlock
                    {
                        Text = session.Title,
                        FontSize = 14,
                        FontWeight = FontWeights.Bold,
                        Foreground = (Brush)FindResource("TextPrimaryBrush")
                    });
                    var dateStack = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
                    dateStack.Children.Add(new TextBlock
                    {
                        Text = $"📅 {session.CreatedAt:g}   •   💬 {session.Messages.Count} messages",
                        FontSize = 11,
                        Foreground = (Brush)FindResource("TextSecondaryBrush")
                    });
                    infoStack.Children.Add(dateStack);

                    if (session.Messages.Count > 0)
                    {
                        // This takes the last message, not the first, so the snippet shows where
                        // the conversation left off. The Count > 0 check above keeps Last() from
                        // throwing on a session with no messages.
                        var lastMessage = session.Messages.Last();
                        // Caps the snippet at 120 characters plus "...". For example, a
                        // 300-character message shows its first 120 characters and then the
                        // ellipsis, while a message of exactly 120 characters is shown whole.
                        // Substring counts UTF-16 units, so the cut can fall inside a surrogate
                        // pair such as an emoji.
                        var snippet = lastMessage.Content.Length > 120 ? lastMessage.Content.Substring(0, 120) + "..." : lastMessage.Content;
                        infoStack.Children.Add(new TextBlock
                        {
                            Text = $"\"{snippet}\"",
                            FontSize = 12,
                            Foreground = (Brush)FindResource("TextSecondaryBrush"),
                            FontStyle = FontStyles.Italic,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 2, 0, 0)
                        });
                    }

                    Grid.SetColumn(infoStack, 0);
                    sessionGrid.Children.Add(infoStack);

                    var buttonsStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                    var resumeBtn = new Button
                    {
                        Content = "💬 Resume Chat",
                        Background = (Brush)FindResource("AccentBrush"),
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 11,
                        Padding = new Thickness(14, 6, 14, 6),
                        Margin = new Thickness(0, 0, 8, 0),
                        Cursor = Cursors.Hand
                    };
                    // The lambda captures this loop's session. C# foreach gives each pass its own
                    // variable, so every button resumes its own conversation.
                    resumeBtn.Click += async (_, _) =>
                    {
                        // The saved session is loaded into the agent before switching the sub-tab
                        // and re-rendering, so the Terminal view opens with that conversation
                        // already in place.
                        geminiAgent.LoadSavedSession(session);
                        activeAiSubTab = "Terminal";
                        ShowNotification($"Resumed chat session: {session.Title}");
                        await RenderAiAssistantAsync();
                    };
                    buttonsStack.Children.Add(resumeBtn);

                    var deleteBtn = new Button
                    {
                        Content = "🗑️",
                        Background = Brushes.Transparent,
                        Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                        BorderThickness = new Thickness(0),
                        FontSize = 13,
                        Padding = new Thickness(8, 6, 8, 6),
                        Cursor = Cursors.Hand,
                        ToolTip = "Delete this conversation"
                    };
                    // Deletion happens at once, with no confirmation, unlike Clear All History.
                    // The target is chosen by session.Id, not by its position in the list, so a
                    // stale list cannot remove the wrong entry.
                    deleteBtn.Click += async (_, _) =>
                    {
                        await AiChatHistoryService.DeleteSessionAsync(appSettings, session.Id);
                        ShowNotification("Deleted conversation.");
                        await RenderAiAssistantAsync();
                    };
                    buttonsStack.Children.Add(deleteBtn);

                    Grid.SetColumn(buttonsStack, 1);
                    sessionGrid.Children.Add(buttonsStack);

                    sessionCard.Child = sessionGrid;
                    sessionsStack.Children.Add(sessionCard);
                }

                scrollContainer.Content = sessionsStack;
                container.Children.Add(scrollContainer);
            }

            return container;
        }

    }
}
