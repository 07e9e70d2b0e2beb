/*
 * Drives the assistant chat pane by starting, clearing and saving sessions on the shared
 * geminiAgent conversation history, holding one attached file for the next prompt, and sending
 * input from a button or the Enter key. Handlers that change the history or the active sub-tab
 * then await RenderAiAssistantAsync, so the pane is redrawn from that shared state. Quick-action
 * buttons add a canned user prompt, ask for a completion and parse an action from the reply. They
 * run that action locally unless it is an image upload, passing callbacks that apply history and
 * settings changes on the UI thread.
 */
using planet_tweaks.Services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Win32;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        private void AiScrollToEndBtn_Click(object sender, RoutedEventArgs e)
        {
            chatScroll.ScrollToEnd();
        }

        private async void SaveAiChatBtn_Click(object sender, RoutedEventArgs e)
        {
            // The session is archived only when the history holds more than one message; with one
            // or zero entries it is dropped without saving.
            if (geminiAgent.ConversationHistory.Count > 1)
            {
                await AiChatHistoryService.SaveSessionAsync(appSettings, "", geminiAgent.ConversationHistory);
            }
            geminiAgent.ClearHistory(appSettings.CustomAiAgentName);
            // Clearing the pending approval keeps an approval prompt from the discarded
            // conversation out of the new session.
            pendingToolApproval = null;
            activeAiSubTab = "Terminal";
            ShowNotification("Started a fresh chat session.", true);
            await RenderAiAssistantAsync();
        }

        private async void ClearAiChatBtn_Click(object sender, RoutedEventArgs e)
        {
            geminiAgent.ClearHistory(appSettings.CustomAiAgentName);
            pendingToolApproval = null;
            await RenderAiAssistantAsync();
        }

        private void AiAttachBtn_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Image or Log to Attach",
                Filter = "All Supported Files|*.png;*.jpg;*.jpeg;*.bmp;*.txt;*.log|Image Files|*.png;*.jpg;*.jpeg;*.bmp|Log Files|*.txt;*.log"
            };
            if (dlg.ShowDialog() == true)
            {
                // The same field holds the chosen path whether it is an image or a .txt/.log file.
                aiChatPendingImage = dlg.FileName;
                attachBtn.Content = "Attached";
                attachBtn.ToolTip = $"Attached: {Path.GetFileName(aiChatPendingImage)}";
                ShowNotification($"Attached {Path.GetFileName(aiChatPendingImage)} to next prompt.", true);
            }
        }

        private void AiChatInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            placeholder.Visibility = string.IsNullOrEmpty(inputTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AiSendBtn_Click(object sender, RoutedEventArgs e)
        {
            // The call is not awaited, so the click handler returns immediately.
            SendAiChatAsync();
        }

        private void AiInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a plain Enter sends; Shift+Enter is left unhandled and reaches the text box.
            if (e.Key == System.Windows.Input.Key.Enter && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == 0)
            {
                // Marking the key handled keeps the Enter that triggered the send from reaching
                // the text box.
                e.Handled = true;
                SendAiChatAsync();
            }
        }

        private Button BuildQuickActionBtn(string label, string fullPrompt)
        {
            var btn = new Button
            {
                Content = label,
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(0, 0, 8, 6),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btn.Click += async (s, e) =>
            {
                activeAiSubTab = "Terminal";
                // The prompt is appended and rendered before the request so it appears at once
                // while the reply is pending.
                geminiAgent.ConversationHistory.Add(new AgentMessage("user", fullPrompt, DateTime.Now));
                await RenderAiAssistantAsync();

                var sysPrompt = AiAssistantService.BuildSystemPromptWithRules(appSettings.CustomAiInstructions, AiPersonaRules());
                string reply = await AiAssistantService.ChatCompletionAsync(appSettings, sysPrompt, geminiAgent.ConversationHistory);

                var action = AiAssistantService.ParseAiAction(reply);
                // A reply with no parsable action gives null, which still counts as local and is
                // passed to ExecuteAiActionAsync; only an "upload_image" action is skipped here.
                bool runLocal = action == null || action.Type != "upload_image";
                
                if (runLocal)
                {
                    // Each callback wraps its work in Dispatcher.Invoke so history and settings
                    // change on the UI thread, whichever thread the service calls it from.
                    await AiAssistantService.ExecuteAiActionAsync(
                        action,
                        msg => Dispatcher.Invoke(() => geminiAgent.ConversationHistory.Add(msg)),
                        () => Dispatcher.Invoke(geminiAgent.ConversationHistory.Clear),
                        (key, value) => Dispatcher.Invoke(() =>
                        {
                            // The key is used as a settings property name through reflection; an
                            // unknown name finds no property and sets nothing, but the save and UI
                            // refresh below still run.
                            appSettings.GetType().GetProperty(key)?.SetValue(appSettings, value);
                            // The save is started but not awaited, so the UI refresh happens
                            // before it finishes.
                            _ = appSettings.SaveAsync();
                            ApplySettingsToUi();
                        }));
                }
                await RenderAiAssistantAsync();
            };
            return btn;
        }
    }
}
