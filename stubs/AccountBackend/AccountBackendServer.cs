// Stand-in for the account backend (auth and the gamer_profiles table) that FirebaseAuthService and
// SupabaseCloudService call. Plain HttpListener, users and rows kept in memory only.
// Start: dotnet run --project stubs/AccountBackend [-- http://localhost:5380/]
// Point the program at it with the AccountBackendUrl setting.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace planet_tweaks.Stubs;

/// <summary>
/// Serves /auth/v1/signup, /auth/v1/token?grant_type=password, /auth/v1/recover, /auth/v1/user
/// (GET, PUT) and /rest/v1/gamer_profiles (GET ?email=eq.x, POST upsert on email).
/// </summary>
public sealed class AccountBackendServer : IDisposable
{
    private sealed class User
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public required string Email { get; init; }
        public required byte[] PasswordHash { get; set; }
        public JsonObject Metadata { get; set; } = new();
    }

    private readonly HttpListener listener = new();
    private readonly ConcurrentDictionary<string, User> usersByEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, User> usersByToken = new();
    private readonly ConcurrentDictionary<string, JsonObject> profilesByEmail = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The address it listens on, ending in "/".</summary>
    public string Prefix { get; }

    public AccountBackendServer(string prefix)
    {
        Prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        listener.Prefixes.Add(Prefix);
    }

    public void Start()
    {
        listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public void Dispose() => listener.Close();

    private async Task LoopAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch
            {
                return;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        JsonNode? body;
        try
        {
            (status, body) = Route(request);
        }
        catch (JsonException)
        {
            (status, body) = Error(400, "bad_json", "Could not parse request body as JSON");
        }
        byte[] bytes = body is null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private (int, JsonNode?) Route(HttpListenerRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Headers["apikey"]))
        {
            return (401, new JsonObject { ["message"] = "No API key found in request" });
        }
        string path = request.Url!.AbsolutePath.TrimEnd('/');
        return (request.HttpMethod, path) switch
        {
            ("POST", "/auth/v1/signup") => SignUp(ReadBody(request)),
            ("POST", "/auth/v1/token") => request.QueryString["grant_type"] == "password"
                ? SignIn(ReadBody(request))
                : Error(400, "unsupported_grant_type", "Unsupported grant type"),
            ("POST", "/auth/v1/recover") => Recover(ReadBody(request)),
            ("GET", "/auth/v1/user") => WithUser(request, user => (200, UserJson(user))),
            ("PUT", "/auth/v1/user") => WithUser(request, user => UpdateUser(user, ReadBody(request))),
            ("POST", "/rest/v1/gamer_profiles") => UpsertProfile(request, ReadBody(request)),
            ("GET", "/rest/v1/gamer_profiles") => (200, QueryProfiles(request.QueryString["email"])),
            _ => Error(404, "not_found", "No such endpoint")
        };
    }

    private (int, JsonNode?) SignUp(JsonObject body)
    {
        string email = body["email"]?.GetValue<string>()?.Trim() ?? string.Empty;
        string password = body["password"]?.GetValue<string>() ?? string.Empty;
        if (!email.Contains('@')) return Error(400, "validation_failed", "Unable to validate email address: invalid format");
        if (password.Length < 6) return Error(422, "weak_password", "Password should be at least 6 characters.");
        var user = new User
        {
            Email = email,
            PasswordHash = Hash(password),
            Metadata = body["data"] as JsonObject is { } data ? (JsonObject)data.DeepClone() : new JsonObject()
        };
        if (!usersByEmail.TryAdd(email, user)) return Error(422, "user_already_exists", "User already registered");
        return (200, Session(user));
    }

    private (int, JsonNode?) SignIn(JsonObject body)
    {
        string email = body["email"]?.GetValue<string>()?.Trim() ?? string.Empty;
        string password = body["password"]?.GetValue<string>() ?? string.Empty;
        if (usersByEmail.TryGetValue(email, out var user) && CryptographicOperations.FixedTimeEquals(user.PasswordHash, Hash(password)))
        {
            return (200, Session(user));
        }
        return Error(400, "invalid_credentials", "Invalid login credentials");
    }

    private (int, JsonNode?) Recover(JsonObject body)
    {
        string email = body["email"]?.GetValue<string>()?.Trim() ?? string.Empty;
        if (!email.Contains('@')) return Error(400, "validation_failed", "Unable to validate email address: invalid format");
        // Like the real service, the answer does not tell whether the account exists. No mail is
        // sent here; the console shows where the link would have gone.
        if (usersByEmail.ContainsKey(email)) Console.WriteLine($"[account-backend] password reset link for {email}");
        return (200, new JsonObject());
    }

    private (int, JsonNode?) WithUser(HttpListenerRequest request, Func<User, (int, JsonNode?)> action)
    {
        string auth = request.Headers["Authorization"] ?? string.Empty;
        string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : string.Empty;
        return usersByToken.TryGetValue(token, out var user) ? action(user) : Error(401, "bad_jwt", "invalid JWT: unable to parse or verify signature");
    }

    private (int, JsonNode?) UpdateUser(User user, JsonObject body)
    {
        if (body["data"] is JsonObject data)
        {
            lock (user)
            {
                foreach (var (key, value) in data) user.Metadata[key] = value?.DeepClone();
            }
        }
        if (body["password"]?.GetValue<string>() is { } password)
        {
            if (password.Length < 6) return Error(422, "weak_password", "Password should be at least 6 characters.");
            user.PasswordHash = Hash(password);
        }
        return (200, UserJson(user));
    }

    private (int, JsonNode?) UpsertProfile(HttpListenerRequest request, JsonObject row)
    {
        string email = row["email"]?.GetValue<string>()?.Trim() ?? string.Empty;
        if (email.Length == 0) return (400, new JsonObject { ["code"] = "23502", ["message"] = "null value in column \"email\" violates not-null constraint" });
        bool merge = (request.Headers["Prefer"] ?? string.Empty).Contains("resolution=merge-duplicates")
                     && request.QueryString["on_conflict"] == "email";
        if (!merge && profilesByEmail.ContainsKey(email))
        {
            return (409, new JsonObject { ["code"] = "23505", ["message"] = "duplicate key value violates unique constraint \"gamer_profiles_email_key\"" });
        }
        profilesByEmail.AddOrUpdate(email, _ => (JsonObject)row.DeepClone(), (_, existing) =>
        {
            lock (existing)
            {
                foreach (var (key, value) in row) existing[key] = value?.DeepClone();
            }
            return existing;
        });
        return (201, null);
    }

    /// <summary>Answers "?email=eq.x" (PostgREST filter form), or every row without a filter.</summary>
    private JsonArray QueryProfiles(string? filter)
    {
        var rows = profilesByEmail.Values.AsEnumerable();
        if (filter != null && filter.StartsWith("eq.", StringComparison.Ordinal))
        {
            string email = filter[3..];
            rows = rows.Where(r => string.Equals(r["email"]?.GetValue<string>(), email, StringComparison.OrdinalIgnoreCase));
        }
        return new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray());
    }

    private JsonObject Session(User user)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        usersByToken[token] = user;
        return new JsonObject
        {
            ["access_token"] = token,
            ["token_type"] = "bearer",
            ["expires_in"] = 3600,
            ["refresh_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            ["user"] = UserJson(user)
        };
    }

    private static JsonObject UserJson(User user)
    {
        lock (user)
        {
            return new JsonObject
            {
                ["id"] = user.Id,
                ["email"] = user.Email,
                ["user_metadata"] = user.Metadata.DeepClone()
            };
        }
    }

    private static JsonObject ReadBody(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        string text = reader.ReadToEnd();
        return text.Length == 0 ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    private static (int, JsonNode?) Error(int status, string code, string message) =>
        (status, new JsonObject { ["code"] = status, ["error_code"] = code, ["msg"] = message });

    private static byte[] Hash(string password) => SHA256.HashData(Encoding.UTF8.GetBytes(password));
}
