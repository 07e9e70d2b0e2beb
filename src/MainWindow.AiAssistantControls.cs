/*
 * Handles the assistant's header controls: an Ollama check-or-launch button, sub-tab buttons, a
 * model-tier combo box and the Ask/Execute mode buttons. Each handler updates appSettings,
 * persists it with SaveAsync and, where the view depends on it, re-renders through
 * RenderAiAssistantAsync. The model and mode handlers do nothing when the chosen value already
 * matches the stored one, which avoids redundant saves and redraws.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        private async void Ollama_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the check runs so repeated clicks cannot start
            // overlapping checks.
            ollamaBtn.IsEnabled = false;
            ollamaBtn.Content = "⏳ Checking Ollama...";

            bool isAlive = await AiAssistantService.IsOllamaRunningAsync(appSettings);
            if (isAlive)
            {
                var models = await AiAssistantService.GetInstalledOllamaModelsAsync(appSettings);
                // An empty model list shows "llama3.2" in the message instead of an empty list.
                ShowNotification($"✓ Ollama is online! Available models: {(models.Count > 0 ? string.Join(", ", models) : "llama3.2")}", true);
                appSettings.PreferOllamaLocalAi = true;
                await appSettings.SaveAsync();
            }
            else
            {
                ShowNotification("🚀 Launching / Installing Ollama locally in background...", true);
                await AiAssistantService.StartOrInstallOllamaAsync();
                // Both branches set the local-AI preference, so it is enabled whether Ollama was
                // already running or had to be started.
                appSettings.PreferOllamaLocalAi = true;
                await appSettings.SaveAsync();
                ShowNotification("✓ Ollama service initiated! Ready for zero-key local AI execution.", true);
            }

            ollamaBtn.IsEnabled = true;
            // The label reads online after either branch, including after a launch whose outcome
            // is not checked here.
            ollamaBtn.Content = "🦙 Ollama Online";
        }

        private Button BuildAiTabButton(string label, string targetTab, string icon)
        {
            // Highlighting reflects the sub-tab at build time; a click stores the new tab and
            // re-renders, which rebuilds these buttons with the new highlight.
            bool isActive = activeAiSubTab == targetTab;
            var btn = new Button
            {
                Content = $"{icon} {label}",
                Background = isActive ? (Brush)FindResource("AccentBrush") : Brushes.Transparent,
                BorderBrush = isActive ? (Brush)FindResource("AccentBrush") : Brushes.Transparent,
                BorderThickness = new Thickness(1),
                Foreground = isActive ? Brushes.Black : (Brush)FindResource("TextSecondaryBrush"),
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Padding = new Thickness(16, 6, 16, 6),
                Margin = new Thickness(0, 0, 6, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btn.Click += async (s, e) =>
            {
                activeAiSubTab = targetTab;
                await RenderAiAssistantAsync();
            };
            return btn;
        }

        private void AiModelCombo_Loaded(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox)sender;
            foreach (var item in combo.Items)
            {
                // Items that are not ComboBoxItem are skipped; the first item whose Tag equals the
                // stored tier is selected and the search stops.
                if (item is ComboBoxItem cbi && (string)cbi.Tag == appSettings.NovaModelTier)
                {
                    // Setting the selection raises SelectionChanged, but that handler's equality
                    // check turns it into a no-op because the tier already matches.
                    combo.SelectedItem = cbi;
                    break;
                }
            }
        }

        private async void AiModelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The change is applied only for a ComboBoxItem with a string Tag that differs from
            // the stored tier.
            if (modelCombo.SelectedItem is ComboBoxItem cbi && cbi.Tag is string tier && appSettings.NovaModelTier != tier)
            {
                appSettings.NovaModelTier = tier;
                await appSettings.SaveAsync();
                ShowNotification($"⚡ AI model set to {tier}", true);
                await RenderAiAssistantAsync();
            }
        }

        private async void AiModeAskBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved or redrawn when the mode is already "Ask".
            if (appSettings.AiExecutionMode != "Ask")
            {
                appSettings.AiExecutionMode = "Ask";
                await appSettings.SaveAsync();
                ShowNotification("💬 Switched to Ask Mode (Advisory only).", true);
                await RenderAiAssistantAsync();
            }
        }

        private async void AiModeExecuteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved or redrawn when the mode is already "Execute".
            if (appSettings.AiExecutionMode != "Execute")
            {
                appSettings.AiExecutionMode = "Execute";
                await appSettings.SaveAsync();
                ShowNotification("⚡ Switched to Execute Mode (Autonomous PC Actions).", true);
                await RenderAiAssistantAsync();
            }
        }
    }
}
