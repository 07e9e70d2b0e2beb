using System;
using System.Windows;

namespace planet_tweaks;
public partial class MainWindow
{
    private async void ToggleAiAssistantRoute_Click(object sender, RoutedEventArgs e)
    {
        // Open up Planet AI Assistant
        activeAiSubTab = "Studio";
        // This string selects the category to render, so it must match the navigation entry's text
        // exactly.
        selectedCategory = "🤖 Planet AI Assistant";
        BuildNavigation();
        await RenderCategoryAsync(selectedCategory);
    }
}
