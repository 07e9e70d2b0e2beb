using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for the Planet AI Assistant page (issue 11), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private string activeAiSubTab = "Terminal";

    private ScrollViewer chatScroll = null!;
    private Button attachBtn = null!;
    private Button ollamaBtn = null!;
    private TextBox inputTextBox = null!;
    private TextBlock placeholder = null!;
    private ComboBox modelCombo = null!;

    private Task RenderAiAssistantAsync() => throw new NotImplementedException();

    private Task SendAiChatAsync() => throw new NotImplementedException();

    private Task<bool> RequestToolApprovalAsync(ToolCallInfo call) => throw new NotImplementedException();

    private void ApplySettingsToUi() => throw new NotImplementedException();

    // The members below are used only by call sites that issue 11's joins re-point
    // (MainWindow.AiAssistant.cs:92-106, MainWindow.Settings.cs:215, MainWindow.3.xaml.cs:228).
    private List<AgentMessage> AiConversation => throw new NotImplementedException();

    private GeminiAgent aiAssistant => throw new NotImplementedException();

    private void ManageSoftwareButton_OnClick(object sender, RoutedEventArgs e) => throw new NotImplementedException();
}
