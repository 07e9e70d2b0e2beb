/*
 * Opens the AI assistant page with its Studio sub-tab chosen before navigation starts.
 */
using System;
using System.Windows;

namespace planet_tweaks;
public partial class MainWindow
{
    private async void ToggleAiAssistantRoute_Click(object sender, RoutedEventArgs e)
    {
        // Open up Planet AI Assistant
        activeAiSubTab = "Studio";
        await NavigateToCategoryAsync("🤖 Planet AI Assistant");
    }
}
