using System.Text.Json;

namespace planet_tweaks.Services;

/// <summary>
/// Saves, lists and deletes AI chat sessions in AppSettings.SavedChatHistoryJson.
/// </summary>
public static class AiChatHistoryService
{
    /// <summary>
    /// The saved sessions, newest first; a blank or corrupt store gives an empty list.
    /// </summary>
    public static List<AiChatSession> LoadSessions(AppSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.SavedChatHistoryJson)) return new List<AiChatSession>();
        try
        {
            var sessions = JsonSerializer.Deserialize<List<AiChatSession>>(settings.SavedChatHistoryJson) ?? new List<AiChatSession>();
            return sessions.OrderByDescending(s => s.CreatedAt).ToList();
        }
        catch (JsonException)
        {
            return new List<AiChatSession>();
        }
    }

    /// <summary>
    /// Stores a copy of the messages as a new session. A blank title becomes the first user
    /// message, cut to 48 characters.
    /// </summary>
    public static async Task SaveSessionAsync(AppSettings settings, string title, IEnumerable<AgentMessage> messages)
    {
        var copy = messages.ToList();
        if (string.IsNullOrWhiteSpace(title))
        {
            title = copy.FirstOrDefault(m => m.Sender == "user" && !string.IsNullOrWhiteSpace(m.Content))?.Content.Trim() ?? $"Chat {DateTime.Now:g}";
            if (title.Length > 48) title = title.Substring(0, 48);
        }
        var sessions = LoadSessions(settings);
        sessions.Insert(0, new AiChatSession { Id = Guid.NewGuid().ToString("N"), Title = title, CreatedAt = DateTime.Now, Messages = copy });
        await StoreAsync(settings, sessions);
    }

    public static async Task DeleteSessionAsync(AppSettings settings, string id)
    {
        var sessions = LoadSessions(settings);
        sessions.RemoveAll(s => s.Id == id);
        await StoreAsync(settings, sessions);
    }

    public static async Task ClearAllSessionsAsync(AppSettings settings)
    {
        settings.SavedChatHistoryJson = string.Empty;
        await settings.SaveAsync();
    }

    private static async Task StoreAsync(AppSettings settings, List<AiChatSession> sessions)
    {
        settings.SavedChatHistoryJson = JsonSerializer.Serialize(sessions);
        await settings.SaveAsync();
    }
}
