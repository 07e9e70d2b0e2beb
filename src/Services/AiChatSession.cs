namespace planet_tweaks.Services;

/// <summary>
/// One saved AI chat: id, title, creation time and its messages.
/// </summary>
public sealed class AiChatSession
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public List<AgentMessage> Messages { get; set; } = new();
}
