// Stand-in for the AI endpoints that AiAssistantService calls: Ollama's GET /api/tags and
// POST /api/chat, and the cloud endpoint's POST /api/ai. Plain HttpListener on 127.0.0.1; it
// answers in the shapes the client reads, from a reply queue a test fills, else by echoing the
// last user message. Start by hand with `dotnet run --project stubs/AiServer [port]`.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace planet_tweaks.Stubs;

public sealed class AiServer
{
    private HttpListener? listener;

    /// <summary>Replies handed out in order; when empty the server echoes the last user text.</summary>
    public ConcurrentQueue<string> Replies { get; } = new();

    /// <summary>Every request body received, as "METHOD /path body".</summary>
    public ConcurrentQueue<string> Bodies { get; } = new();

    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 11434;
        var server = new AiServer();
        server.Start(port);
        Console.WriteLine($"AI stand-in on http://127.0.0.1:{port} (OllamaEndpoint; CloudAiEndpoint = http://127.0.0.1:{port}/api/ai). Ctrl+C stops it.");
        await Task.Delay(Timeout.Infinite);
    }

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(() => ServeAsync(listener));
    }

    public void Stop()
    {
        listener?.Close();
        listener = null;
    }

    private async Task ServeAsync(HttpListener http)
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await http.GetContextAsync();
            }
            catch (Exception) when (!http.IsListening)
            {
                return;
            }
            try
            {
                await HandleAsync(context);
            }
            catch (Exception ex)
            {
                await WriteAsync(context.Response, 500, new JsonObject { ["error"] = ex.Message });
            }
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        string path = context.Request.Url!.AbsolutePath;
        string method = context.Request.HttpMethod;
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        string body = await reader.ReadToEndAsync();
        Bodies.Enqueue($"{method} {path} {body}");

        if (method == "GET" && path == "/api/tags")
        {
            await WriteAsync(context.Response, 200, new JsonObject { ["models"] = new JsonArray(new JsonObject { ["name"] = "llama3.2" }) });
        }
        else if (method == "POST" && path == "/api/chat")
        {
            string reply = NextReply(JsonNode.Parse(body));
            await WriteAsync(context.Response, 200, new JsonObject
            {
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply },
                ["done"] = true
            });
        }
        else if (method == "POST" && path == "/api/ai")
        {
            await WriteAsync(context.Response, 200, new JsonObject { ["reply"] = NextReply(JsonNode.Parse(body)) });
        }
        else
        {
            await WriteAsync(context.Response, 404, new JsonObject { ["error"] = $"no route {method} {path}" });
        }
    }

    private string NextReply(JsonNode? request)
    {
        if (Replies.TryDequeue(out var queued)) return queued;
        var lastUser = request?["messages"]?.AsArray().LastOrDefault(m => (string?)m?["role"] == "user");
        return $"Stand-in reply: {(string?)lastUser?["content"]}";
    }

    private static async Task WriteAsync(HttpListenerResponse response, int status, JsonNode json)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        await response.OutputStream.WriteAsync(bytes);
        response.Close();
    }
}
