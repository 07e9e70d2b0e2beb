namespace planet_tweaks.Services;

/// <summary>
/// Saves, lists and deletes AI chat sessions in AppSettings.SavedChatHistoryJson.
/// </summary>
public static class AiChatHistoryService
{
    public static List<AiChatSession> LoadSessions(AppSettings settings) => throw new NotImplementedException();

    public static Task SaveSessionAsync(AppSettings settings, string title, IEnumerable<AgentMessage> messages) => throw new NotImplementedException();

    public static Task DeleteSessionAsync(AppSettings settings, string id) => throw new NotImplementedException();

    public static Task ClearAllSessionsAsync(AppSettings settings) => throw new NotImplementedException();
}
