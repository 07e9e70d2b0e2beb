namespace planet_tweaks.Services;

/// <summary>
/// The AI coach's conversation: the shown and saved chat history.
/// </summary>
public sealed class GeminiAgent
{
    public GeminiAgent(string agentName) => throw new NotImplementedException();

    public List<AgentMessage> ConversationHistory { get; } = new();

    public void ClearHistory(string agentName) => throw new NotImplementedException();

    // Used only by MainWindow.Settings.cs:215, which issue 11's join re-points to ClearHistory(string).
    public void ClearHistory() => throw new NotImplementedException();

    public void ResetConversation() => throw new NotImplementedException();

    public void LoadSavedSession(AiChatSession session) => throw new NotImplementedException();
}
