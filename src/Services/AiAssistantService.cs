/*
 * Sends a chat to a language model and turns the reply into app actions. A caller builds the
 * system text with BuildSystemPromptWithRules and passes it with the conversation to
 * ChatCompletionAsync. That method picks a local Ollama server, the Gemini API or the cloud
 * endpoint, in that order, and returns the reply as text. ParseAiAction turns the text into an
 * AiAction, and ExecuteAiActionAsync applies it through the caller's delegates to change a
 * setting, clear the chat or post a message. Attachments are read from disk on every send: images
 * go as base64 and other files as inline text.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// The AI coach client: Ollama, Gemini or the cloud endpoint, prompt building and reply actions.
/// </summary>
public static class AiAssistantService
{
    /// <summary>
    /// A single client serves every request in the class. Only the Ollama probes set a short limit,
    /// through cancellation tokens, so the Gemini and cloud posts use the client's default timeout.
    /// </summary>
    private static readonly HttpClient Http = new();

    // The same rules the Studio page shows as its safety guardrails; the coach is told to keep them.
    private static readonly string[] GuardLines =
    {
        "• Core Kernel Files Immutable: ntoskrnl.exe, hal.dll, bootmgr, System32, SysWOW64, WinSxS, and .sys drivers can never be modified or deleted.",
        "• Anti-Cheat Protected: Vanguard (vgc), EasyAntiCheat, BattlEye, and FACEIT cannot be killed or suspended under any circumstances.",
        "• Bad Tweaks Blocked: ACPI timer stripping, BCD clock skew (useplatformclock/tscsyncpolicy), and keyboard repeating loops are permanently denied.",
        "• Destructive Commands Intercepted: Format-Volume, diskpart, partition wipes, and root Windows deletions are hard-blocked by SafetyPolicy."
    };

    /// <summary>
    /// IsImage lowers the path's extension before checking this list, so "shot.PNG" counts as an
    /// image. Any other extension, such as .txt or .log, is treated as a text attachment.
    /// </summary>
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

    /// <summary>
    /// True when GET {OllamaEndpoint}/api/tags answers with success within 2 seconds.
    /// </summary>
    public static async Task<bool> IsOllamaRunningAsync(AppSettings settings)
    {
        // Any error is reported as not running rather than thrown, whether it is the 2-second
        // cancellation, a refused connection or a malformed endpoint.
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            using var response = await Http.GetAsync(OllamaUrl(settings, "/api/tags"), cts.Token);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The models[].name values of {OllamaEndpoint}/api/tags; empty when Ollama cannot be reached.
    /// </summary>
    public static async Task<List<string>> GetInstalledOllamaModelsAsync(AppSettings settings)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            var tags = await Http.GetFromJsonAsync<JsonNode>(OllamaUrl(settings, "/api/tags"), cts.Token);
            // Entries that are null or lack "name" are skipped, so
            // {"models":[{"name":"llama3"},{}]} gives ["llama3"]. A reply of another shape throws,
            // and the catch turns that into an empty list.
            return tags?["models"]?.AsArray().Select(m => (string?)m?["name"]).OfType<string>().ToList() ?? new List<string>();
        }
        catch (Exception)
        {
            return new List<string>();
        }
    }

    /// <summary>
    /// Runs `ollama serve` hidden; when ollama.exe is not found it is installed with winget first.
    /// </summary>
    public static async Task StartOrInstallOllamaAsync()
    {
        string? exe = FindOllamaExe();
        if (exe == null)
        {
            // The install is awaited, but its outcome is not checked here; the second search is
            // the only test of whether it worked.
            await new CommandExecutor().RunAsync("winget", "install -e --id Ollama.Ollama --accept-source-agreements --accept-package-agreements");
            exe = FindOllamaExe();
        }
        // If no ollama.exe turns up after the install, nothing is started and no error is
        // reported.
        if (exe == null) return;
        // The server is started but not awaited or kept, so callers can only learn that it is up
        // by polling IsOllamaRunningAsync.
        Process.Start(new ProcessStartInfo(exe, "serve") { UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
    }

    // The installer's per-user folder comes first: a fresh install is not yet on this process's PATH.
    private static string? FindOllamaExe()
    {
        var folders = new List<string> { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Ollama") };
        folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
        // FirstOrDefault stops at the first folder that holds ollama.exe, so a per-user install
        // wins over any copy found on PATH.
        return folders.Select(f => Path.Combine(f, "ollama.exe")).FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// The coach's system prompt: role, safety guardrails and the action format, then the
    /// "Custom instructions" and "Persona" sections when their text is given.
    /// </summary>
    public static string BuildSystemPromptWithRules(string instructions, string rules)
    {
        var sb = new StringBuilder();
        sb.AppendLine("You are the PC gaming performance coach inside Planet Tweaks, a Windows tweaking tool. Give short, practical advice on FPS, latency, network and Windows settings.");
        sb.AppendLine();
        sb.AppendLine("Safety guardrails you must always keep:");
        foreach (var line in GuardLines) sb.AppendLine(line);
        sb.AppendLine();
        // This is the exact shape ParseAiAction looks for. The "key" must be an AppSettings
        // property name, because ExecuteAiActionAsync finds it by reflection.
        sb.AppendLine("To change one of the app's settings, put one JSON object in a ```json block: {\"action\":\"set_setting\",\"key\":\"<AppSettings property, e.g. EnableVoiceAssistant>\",\"value\":\"<new value>\",\"message\":\"<what you change and why>\"}.");
        sb.AppendLine("To clear the chat use {\"action\":\"clear_chat\",\"message\":\"...\"}. Otherwise answer in plain text.");
        // Blank or whitespace-only text leaves out the whole section, heading included. Persona is
        // added after this section, so it ends the prompt.
        if (!string.IsNullOrWhiteSpace(instructions))
        {
            sb.AppendLine();
            sb.AppendLine("Custom instructions:");
            sb.AppendLine(instructions.Trim());
        }
        if (!string.IsNullOrWhiteSpace(rules))
        {
            sb.AppendLine();
            sb.AppendLine("Persona:");
            sb.AppendLine(rules.Trim());
        }
        return sb.ToString();
    }

    /// <summary>
    /// Sends the conversation to the first route that applies: Ollama (preferred and running), Gemini
    /// (an API key resolves), else the cloud endpoint. Never throws; a failure comes back as "⚠️ …".
    /// </summary>
    public static async Task<string> ChatCompletionAsync(AppSettings settings, string systemPrompt, IReadOnlyList<AgentMessage> conversation)
    {
        // The agent name is added here, so all three routes get the same system text. For example,
        // a name of "Coach" gives "You are Coach." on its own line before the prompt.
        string system = $"You are {settings.CustomAiAgentName}.\n{systemPrompt}";
        try
        {
            // The preference alone is not enough. If the 2-second probe fails, the call falls
            // through to Gemini or the cloud route instead of returning an error.
            if (settings.PreferOllamaLocalAi && await IsOllamaRunningAsync(settings))
            {
                // The Ollama body puts the system message first, then one entry per turn. An image
                // goes as base64 in "images", and "stream": false asks for a single JSON reply.
                var body = new JsonObject
                {
                    ["model"] = settings.OllamaModel,
                    ["stream"] = false,
                    ["messages"] = new JsonArray(new JsonNode[] { new JsonObject { ["role"] = "system", ["content"] = system } }
                        .Concat(conversation.Select(m =>
                        {
                            var message = new JsonObject { ["role"] = Role(m), ["content"] = ContentWithText(m) };
                            if (ReadImage(m) is string image) message["images"] = new JsonArray(image);
                            return (JsonNode)message;
                        })).ToArray())
                };
                var reply = await PostAsync(OllamaUrl(settings, "/api/chat"), body);
                // A reply with no message.content gives an empty string, not the warning text.
                return (string?)reply?["message"]?["content"] ?? string.Empty;
            }

            string apiKey = AppSettings.ResolveApiKey(settings);
            // An empty key skips Gemini, so the cloud endpoint is the last route.
            if (!string.IsNullOrEmpty(apiKey))
            {
                // For Gemini, the system text goes in system_instruction. Each turn has a text
                // part, plus an inline_data part with a MIME type when it has an image.
                var body = new JsonObject
                {
                    ["system_instruction"] = new JsonObject { ["parts"] = new JsonArray(new JsonObject { ["text"] = system }) },
                    ["contents"] = new JsonArray(conversation.Select(m =>
                    {
                        var parts = new JsonArray(new JsonObject { ["text"] = ContentWithText(m) });
                        if (ReadImage(m) is string image)
                            parts.Add(new JsonObject { ["inline_data"] = new JsonObject { ["mime_type"] = ImageMime(m.ImageAttachmentPath!), ["data"] = image } });
                        // Gemini only accepts the roles "user" and "model", so assistant turns are
                        // sent as "model".
                        return (JsonNode)new JsonObject { ["role"] = Role(m) == "user" ? "user" : "model", ["parts"] = parts };
                    }).ToArray())
                };
                using var request = new HttpRequestMessage(HttpMethod.Post, $"https://generativelanguage.googleapis.com/v1beta/models/{settings.GeminiModel}:generateContent")
                {
                    Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("x-goog-api-key", apiKey);
                using var response = await Http.SendAsync(request);
                // A status other than success throws here, and the catch at the end turns it into
                // the warning line.
                response.EnsureSuccessStatusCode();
                var reply = JsonNode.Parse(await response.Content.ReadAsStringAsync());
                var parts = reply?["candidates"]?[0]?["content"]?["parts"]?.AsArray();
                // The text parts of the first candidate are joined in order. A reply with no
                // candidates gives an empty string.
                return string.Concat(parts?.Select(p => (string?)p?["text"]) ?? Enumerable.Empty<string?>());
            }

            var cloudBody = new JsonObject
            {
                ["model"] = settings.NovaModelTier,
                ["speed"] = settings.AiReasoningSpeed,
                ["system"] = system,
                ["messages"] = new JsonArray(conversation.Select(m => (JsonNode)new JsonObject { ["role"] = Role(m), ["content"] = ContentWithText(m) }).ToArray())
            };
            // This route sends text-only messages and at most one image, taken from the last user
            // message; images on earlier turns are not sent.
            if (conversation.LastOrDefault(m => Role(m) == "user") is AgentMessage lastUser && ReadImage(lastUser) is string lastImage)
                cloudBody["image"] = lastImage;
            var cloudReply = await PostAsync(settings.CloudAiEndpoint, cloudBody);
            return (string?)cloudReply?["reply"] ?? string.Empty;
        }
        catch (Exception ex)
        {
            // The catch also covers attachment files that cannot be read, as well as timeouts and
            // HTTP errors.
            return $"⚠️ {settings.CustomAiAgentName} could not be reached: {ex.Message}";
        }
    }

    /// <summary>
    /// Trimming the endpoint means one ending in "/" still gets a single slash before "api".
    /// </summary>
    private static string OllamaUrl(AppSettings settings, string path) => settings.OllamaEndpoint.TrimEnd('/') + path;

    /// <summary>
    /// Any sender other than "user" is sent with the role "assistant".
    /// </summary>
    private static string Role(AgentMessage message) => message.Sender == "user" ? "user" : "assistant";

    private static async Task<JsonNode?> PostAsync(string url, JsonObject body)
    {
        using var response = await Http.PostAsync(url, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    private static bool IsImage(string path) => ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    /// <summary>
    /// This is only called for paths IsImage accepted, so .jpg and .jpeg reach the default branch.
    /// </summary>
    private static string ImageMime(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".bmp" => "image/bmp",
        _ => "image/jpeg"
    };

    // A text or log attachment goes in as text, capped at 8 KB so a long log cannot fill the context.
    private static string ContentWithText(AgentMessage message)
    {
        string? path = message.ImageAttachmentPath;
        // The reply text is sent unchanged when there is no attachment, when it is an image, or
        // when the file no longer exists; a missing file is skipped without notice.
        if (path == null || IsImage(path) || !File.Exists(path)) return message.Content;
        string text = File.ReadAllText(path);
        // The limit counts characters, not bytes: a 20,000-character log keeps only its first
        // 8,192.
        if (text.Length > 8192) text = text.Substring(0, 8192);
        return $"{message.Content}\n\n[Attached file {Path.GetFileName(path)}]\n{text}";
    }

    private static string? ReadImage(AgentMessage message)
    {
        string? path = message.ImageAttachmentPath;
        // The whole image is read and encoded again on every send. A missing file gives null, so
        // the message goes as text only.
        return path != null && IsImage(path) && File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : null;
    }

    /// <summary>
    /// Reads the first JSON object with an "action" member, bare or in a ```json fence. Its
    /// "message" becomes the Message, else the text around it. Text with no action is a "reply";
    /// a blank reply gives null.
    /// </summary>
    public static AiAction? ParseAiAction(string reply)
    {
        if (string.IsNullOrWhiteSpace(reply)) return null;
        // Every '{' is tried as the start of an object, from left to right. A stray brace or an
        // object without an action is passed over, and the next brace is tried, including braces
        // nested inside the rejected object.
        for (int start = reply.IndexOf('{'); start >= 0; start = reply.IndexOf('{', start + 1))
        {
            // Utf8JsonReader works on bytes, so the text from this brace on is encoded.
            // TryParseValue reads a single value and stops, so prose after the object does not
            // stop the parse.
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Substring(start));
            var reader = new Utf8JsonReader(bytes);
            JsonDocument? doc;
            try
            {
                // A false result means the value is incomplete, and a JsonException means it is
                // invalid; in both cases the next brace is tried.
                if (!JsonDocument.TryParseValue(ref reader, out doc)) continue;
            }
            catch (JsonException)
            {
                continue;
            }
            using (doc)
            {
                var root = doc.RootElement;
                // Only an object whose "action" is a string counts, so {"action":5} is skipped.
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("action", out var type) || type.ValueKind != JsonValueKind.String) continue;
                // BytesConsumed counts UTF-8 bytes, while Remove counts characters. The count is
                // converted first, because an object containing "é" is one byte longer than it is
                // in characters.
                int length = Encoding.UTF8.GetCharCount(bytes, 0, (int)reader.BytesConsumed);
                string around = reply.Remove(start, length);
                // The emptied fence is dropped with the object, so only the prose around it is left.
                around = Regex.Replace(around, @"```(json)?\s*```", string.Empty).Trim();
                string? message = root.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String ? m.GetString() : null;
                // A string value keeps its content, and any other kind keeps its raw JSON text. So
                // "value":true gives "true" and "value":5 gives "5", which TryConvert can parse. A
                // "key" that is not a string is dropped.
                return new AiAction
                {
                    Type = type.GetString()!,
                    Message = string.IsNullOrWhiteSpace(message) ? around : message,
                    Key = root.TryGetProperty("key", out var key) && key.ValueKind == JsonValueKind.String ? key.GetString() : null,
                    Value = root.TryGetProperty("value", out var value) ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText()) : null
                };
            }
        }
        // When no action object is found, the whole trimmed reply is returned;
        // ExecuteAiActionAsync posts it through its default branch.
        return new AiAction { Type = "reply", Message = reply.Trim() };
    }

    /// <summary>
    /// Runs a parsed action: "set_setting" converts Value to the type of the AppSettings property
    /// named Key and hands it to setSetting, "clear_chat" clears the chat, anything else is shown.
    /// </summary>
    public static Task ExecuteAiActionAsync(AiAction? action, Action<AgentMessage> addMessage, Action clearChat, Action<string, object> setSetting)
    {
        // A null action, which comes from a blank reply, changes nothing.
        if (action == null) return Task.CompletedTask;
        switch (action.Type)
        {
            case "set_setting":
                // The lookup is case-sensitive, so "enableVoiceAssistant" does not match
                // EnableVoiceAssistant and the setting is not applied.
                var property = action.Key == null ? null : typeof(AppSettings).GetProperty(action.Key, BindingFlags.Public | BindingFlags.Instance);
                object? converted = null;
                // setSetting is called only when the property is writable, a value is present and
                // conversion succeeds. In every other case a failed tool result is still shown.
                bool ok = property is { CanWrite: true } && action.Value != null && TryConvert(action.Value, property.PropertyType, out converted);
                if (ok) setSetting(action.Key!, converted!);
                // The success text uses the converted value's string form, so the value "true"
                // shows as "EnableVoiceAssistant = True".
                var output = new ToolExecutionOutput("set_setting", ok, ok ? $"{action.Key} = {converted}" : $"{action.Key} = {action.Value} was not applied");
                addMessage(new AgentMessage("assistant", action.Message, DateTime.Now, new List<ToolExecutionOutput> { output }));
                break;
            case "clear_chat":
                // The action's message is not shown when the chat is cleared.
                clearChat();
                break;
            default:
                // "reply" and any unknown action type are posted as plain assistant text.
                addMessage(new AgentMessage("assistant", action.Message, DateTime.Now));
                break;
        }
        return Task.CompletedTask;
    }

    private static bool TryConvert(string value, Type type, out object? converted)
    {
        try
        {
            // The type's TypeConverter parses with the invariant culture, so "1.5" is read the
            // same in every locale. A value such as "abc" for an int throws and is caught below.
            converted = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            // A null result counts as a failed conversion.
            return converted != null;
        }
        catch (Exception)
        {
            converted = null;
            return false;
        }
    }
}
