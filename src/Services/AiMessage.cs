namespace planet_tweaks.Services;

/// <summary>
/// A chat message as the quick-action buttons write it; used only by MainWindow.AiAssistant.cs:92, which issue 11's join re-points to AgentMessage.
/// </summary>
public sealed class AiMessage
{
    public string Role { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;

    public static implicit operator AgentMessage(AiMessage message) => throw new NotImplementedException();
}
