namespace planet_tweaks.Services;

/// <summary>
/// The AI coach's conversation: the shown and saved chat history.
/// </summary>
public sealed class GeminiAgent
{
    // Kept so ResetConversation can greet with the name of the last ClearHistory.
    private string agentName = string.Empty;

    public GeminiAgent(string agentName) => ClearHistory(agentName);

    public List<AgentMessage> ConversationHistory { get; } = new();

    /// <summary>
    /// Empties the chat down to one greeting, so a chat with anything said has Count > 1.
    /// </summary>
    public void ClearHistory(string agentName)
    {
        this.agentName = agentName;
        ConversationHistory.Clear();
        ConversationHistory.Add(new AgentMessage("assistant", $"Hi, I'm {agentName}, your PC gaming coach. Ask me about FPS, latency, network or Windows settings.", DateTime.Now));
    }

    public void ResetConversation() => ClearHistory(agentName);

    /// <summary>
    /// Replaces the chat with a copy of a saved session's messages.
    /// </summary>
    public void LoadSavedSession(AiChatSession session)
    {
        ConversationHistory.Clear();
        ConversationHistory.AddRange(session.Messages);
    }
}
