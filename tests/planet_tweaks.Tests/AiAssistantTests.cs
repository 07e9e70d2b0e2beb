/*
 * Tests the AI assistant in three groups. AiReplyTests calls the static helpers directly: reply
 * parsing, system-prompt building, action execution, plus the GeminiAgent history. AiEndpointTests
 * starts an AiServer on a free loopback port and points both the Ollama and cloud endpoints at it,
 * then inspects the request bodies the server recorded. AiChatHistoryTests saves, loads, deletes
 * and clears chat sessions held in an AppSettings object. Only AiChatHistoryTests is in the
 * "AppData" collection; the other two classes use no shared app files.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using planet_tweaks.Services;
using planet_tweaks.Stubs;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// These tests need no network or files: every call is to a static or in-memory member.
/// </summary>
public class AiReplyTests
{
    [Fact]
    public void ParseAiActionReadsRepliesAndFencedActions()
    {
        // Text with no JSON becomes a "reply" action whose message is the whole text.
        var plain = AiAssistantService.ParseAiAction("Lower your render scale.");
        Assert.Equal("reply", plain!.Type);
        Assert.Equal("Lower your render scale.", plain.Message);

        // JSON inside a ```json fence is found after leading prose. The JSON boolean true comes
        // back as the string "true".
        var fenced = AiAssistantService.ParseAiAction("Sure.\n```json\n{\"action\":\"set_setting\",\"key\":\"EnableVoiceAssistant\",\"value\":true,\"message\":\"Voice on.\"}\n```");
        Assert.Equal("set_setting", fenced!.Type);
        Assert.Equal("EnableVoiceAssistant", fenced.Key);
        Assert.Equal("true", fenced.Value);
        Assert.Equal("Voice on.", fenced.Message);

        // The brace group that is not valid JSON is kept as text. The later JSON object gives the
        // action, and because that object has no message field, the trimmed text before it becomes
        // the message.
        var noMessage = AiAssistantService.ParseAiAction("Clearing {not json} now. {\"action\":\"clear_chat\"}");
        Assert.Equal("clear_chat", noMessage!.Type);
        Assert.Equal("Clearing {not json} now.", noMessage.Message);

        // Blank input yields null, not an empty reply.
        Assert.Null(AiAssistantService.ParseAiAction("  "));
    }

    [Fact]
    public void SystemPromptHasOnlyTheSectionsGiven()
    {
        // Empty or whitespace instructions and persona drop their sections entirely, while the
        // action-format instructions are always present.
        var bare = AiAssistantService.BuildSystemPromptWithRules("", " ");
        Assert.DoesNotContain("Custom instructions", bare);
        Assert.DoesNotContain("Persona:", bare);
        Assert.Contains("\"action\":\"set_setting\"", bare);

        var full = AiAssistantService.BuildSystemPromptWithRules("Answer in French.", "Chill Gamer");
        // Line endings are normalised so the check holds whether the prompt uses \n or \r\n.
        Assert.Contains("Custom instructions:\nAnswer in French.", full.ReplaceLineEndings("\n"));
        Assert.Contains("Persona:\nChill Gamer", full.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task ExecuteAiActionSetsConvertedValuesOrReportsFailure()
    {
        var added = new List<AgentMessage>();
        var set = new List<(string Key, object Value)>();
        int clears = 0;
        // Run wires three recorders: added collects chat messages, the clear callback counts
        // calls, and set records every setting write with its converted value.
        Task Run(AiAction? action) => AiAssistantService.ExecuteAiActionAsync(action, added.Add, () => clears++, (k, v) => set.Add((k, v)));

        await Run(new AiAction { Type = "set_setting", Key = "EnableVoiceAssistant", Value = "false", Message = "Voice off." });
        // The string "false" is converted to the boolean false before being handed to the setter.
        Assert.Equal(("EnableVoiceAssistant", (object)false), Assert.Single(set));
        Assert.True(Assert.Single(added[0].ExecutedTools!).Success);

        // An unknown key makes no setter call, but the message still arrives, carrying a failed
        // tool entry.
        await Run(new AiAction { Type = "set_setting", Key = "NoSuchSetting", Value = "1", Message = "?" });
        Assert.Single(set);
        Assert.False(Assert.Single(added[1].ExecutedTools!).Success);

        await Run(new AiAction { Type = "clear_chat", Message = "Cleared." });
        Assert.Equal(1, clears);

        // A null action adds no message and triggers no clear, so both counts stay as they were.
        await Run(null);
        Assert.Equal(2, added.Count);
        Assert.Equal(1, clears);
    }

    [Fact]
    public void GeminiAgentGreetsAfterClearAndCopiesALoadedSession()
    {
        var agent = new GeminiAgent("Nova");
        agent.ConversationHistory.Add(new AgentMessage("user", "hi", DateTime.Now));
        // ClearHistory leaves exactly one assistant greeting, which names the agent.
        agent.ClearHistory("Nova");
        var greeting = Assert.Single(agent.ConversationHistory);
        Assert.Equal("assistant", greeting.Sender);
        Assert.Contains("Nova", greeting.Content);

        var session = new AiChatSession { Messages = { new AgentMessage("user", "fps?", DateTime.Now), new AgentMessage("assistant", "cap it", DateTime.Now) } };
        agent.LoadSavedSession(session);
        // Clearing the session's list after loading leaves the agent's history intact, so
        // LoadSavedSession copies the messages instead of keeping the list.
        session.Messages.Clear();
        Assert.Equal(new[] { "fps?", "cap it" }, agent.ConversationHistory.Select(m => m.Content));
    }
}

/// <summary>
/// Each test gets its own AiServer on a port probed at construction, stopped in Dispose.
/// </summary>
public class AiEndpointTests : IDisposable
{
    private readonly AiServer server = new();
    private readonly int port = FreePort();

    public AiEndpointTests()
    {
        // Removes GEMINI_API_KEY from this process's environment, so a key set on the machine
        // cannot reach the service during these tests.
        Environment.SetEnvironmentVariable("GEMINI_API_KEY", null);
        server.Start(port);
    }

    public void Dispose() => server.Stop();

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return free;
    }

    /// <summary>
    /// Both the Ollama endpoint and the cloud endpoint point at the same server. The parameter lets
    /// a test aim at a closed port instead.
    /// </summary>
    private AppSettings Settings(int at) => new()
    {
        OllamaEndpoint = $"http://127.0.0.1:{at}",
        CloudAiEndpoint = $"http://127.0.0.1:{at}/api/ai",
        OllamaModel = "llama3.2",
        NovaModelTier = "Planet Nova Pro Deep Thinker"
    };

    /// <summary>
    /// Takes the most recent body recorded for a route. Each entry holds the route, one separator
    /// character, then the JSON, so "POST /api/chat {...}" yields "{...}".
    /// </summary>
    private JsonNode LastBody(string route) =>
        JsonNode.Parse(server.Bodies.Last(b => b.StartsWith(route)).Substring(route.Length + 1))!;

    [Fact]
    public async Task OllamaRouteSendsModelAndRolesAndReturnsTheQueuedReply()
    {
        // The server returns queued replies, so the exact text can be checked below.
        server.Replies.Enqueue("Cap your FPS at 141.");
        var conversation = new List<AgentMessage> { new("assistant", "Hi", DateTime.Now), new("user", "fps tips?", DateTime.Now) };

        string reply = await AiAssistantService.ChatCompletionAsync(Settings(port), "coach", conversation);

        Assert.Equal("Cap your FPS at 141.", reply);
        var body = LastBody("POST /api/chat");
        Assert.Equal("llama3.2", (string?)body["model"]);
        // A system message is put ahead of the conversation, whose roles keep their original
        // order.
        Assert.Equal(new[] { "system", "assistant", "user" }, body["messages"]!.AsArray().Select(m => (string?)m!["role"]));
        Assert.StartsWith("You are Planet Nova", (string?)body["messages"]![0]!["content"]);
    }

    [Fact]
    public async Task CloudRouteIsUsedWhenOllamaIsNotPreferred()
    {
        var settings = Settings(port);
        settings.PreferOllamaLocalAi = false;

        string reply = await AiAssistantService.ChatCompletionAsync(settings, "coach", new List<AgentMessage> { new("user", "ping?", DateTime.Now) });

        Assert.Equal("Stand-in reply: ping?", reply);
        // The cloud request names the NovaModelTier value as its model.
        Assert.Equal("Planet Nova Pro Deep Thinker", (string?)LastBody("POST /api/ai")["model"]);
        Assert.DoesNotContain(server.Bodies, b => b.StartsWith("POST /api/chat"));
    }

    [Fact]
    public async Task ClosedPortGivesAWarningAndNoThrow()
    {
        // A freshly probed port has no listener, so every call below fails to connect.
        var closed = Settings(FreePort());

        Assert.False(await AiAssistantService.IsOllamaRunningAsync(closed));
        Assert.Empty(await AiAssistantService.GetInstalledOllamaModelsAsync(closed));
        // A failed chat returns a warning string that starts with ⚠️ instead of throwing.
        Assert.StartsWith("⚠️", await AiAssistantService.ChatCompletionAsync(closed, "coach", new List<AgentMessage> { new("user", "hi", DateTime.Now) }));
    }

    [Fact]
    public async Task RunningOllamaIsSeenAndItsModelsListed()
    {
        Assert.True(await AiAssistantService.IsOllamaRunningAsync(Settings(port)));
        // The model list is read from the server and holds only llama3.2.
        Assert.Equal(new[] { "llama3.2" }, await AiAssistantService.GetInstalledOllamaModelsAsync(Settings(port)));
    }
}

/// <summary>
/// Chat sessions live in AppSettings.SavedChatHistoryJson, so each test builds its own AppSettings.
/// </summary>
[Collection("AppData")]
public class AiChatHistoryTests
{
    [Fact]
    public async Task SessionsRoundTripNewestFirstAndCanBeDeletedOrCleared()
    {
        var settings = new AppSettings();
        var tools = new List<ToolExecutionOutput> { new("set_setting", true, "LowRamMode = True") };
        var pending = new ToolCallInfo("set_setting", "LowRamMode = True", "Save RAM", ToolRiskLevel.Low);
        // An empty title makes the service derive one from the first user message, skipping the
        // assistant greeting. The result is cut to its first 48 characters, "Why does my game
        // stutter every few seconds in bi".
        await AiChatHistoryService.SaveSessionAsync(settings, "", new[]
        {
            new AgentMessage("assistant", "Hi", DateTime.Now),
            new AgentMessage("user", "Why does my game stutter every few seconds in big fights?", DateTime.Now),
            new AgentMessage("assistant", "Done.", DateTime.Now, tools, pending)
        });
        // The delay gives the second save a later timestamp, so "newest first" has a definite
        // order.
        await Task.Delay(20);
        await AiChatHistoryService.SaveSessionAsync(settings, "Second", new[] { new AgentMessage("user", "x", DateTime.Now) });

        var sessions = AiChatHistoryService.LoadSessions(settings);
        Assert.Equal(new[] { "Second", "Why does my game stutter every few seconds in bi" }, sessions.Select(s => s.Title));
        // The third message of the older session keeps its tool results and its pending
        // confirmation through the JSON round trip.
        var restored = sessions[1].Messages[2];
        Assert.True(Assert.Single(restored.ExecutedTools!).Success);
        Assert.Equal(pending, restored.PendingConfirmation);

        // Deleting by id removes only that session.
        await AiChatHistoryService.DeleteSessionAsync(settings, sessions[0].Id);
        Assert.Equal(sessions[1].Id, Assert.Single(AiChatHistoryService.LoadSessions(settings)).Id);

        await AiChatHistoryService.ClearAllSessionsAsync(settings);
        Assert.Empty(AiChatHistoryService.LoadSessions(settings));
    }

    [Fact]
    public void CorruptHistoryLoadsEmpty()
    {
        // Unparseable history JSON loads as an empty list instead of throwing.
        Assert.Empty(AiChatHistoryService.LoadSessions(new AppSettings { SavedChatHistoryJson = "[{ broken" }));
    }
}
