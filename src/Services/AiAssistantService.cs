namespace planet_tweaks.Services;

/// <summary>
/// The AI coach client: Ollama, Gemini or the cloud endpoint, prompt building and reply actions.
/// </summary>
public static class AiAssistantService
{
    public static Task<bool> IsOllamaRunningAsync(AppSettings settings) => throw new NotImplementedException();

    public static Task<List<string>> GetInstalledOllamaModelsAsync(AppSettings settings) => throw new NotImplementedException();

    public static Task StartOrInstallOllamaAsync() => throw new NotImplementedException();

    public static string BuildSystemPromptWithRules(string instructions, string rules) => throw new NotImplementedException();

    public static Task<string> ChatCompletionAsync(AppSettings settings, string systemPrompt, IReadOnlyList<AgentMessage> conversation) => throw new NotImplementedException();

    public static AiAction? ParseAiAction(string reply) => throw new NotImplementedException();

    public static Task ExecuteAiActionAsync(AiAction? action, Action<AgentMessage> addMessage, Action clearChat, Action<string, object> setSetting) => throw new NotImplementedException();
}
