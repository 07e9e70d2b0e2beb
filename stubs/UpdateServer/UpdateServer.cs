// Stand-in for the update server that AutoUpdateService and the Settings update tab call. Plain
// HttpListener: it describes one release, whose version is given at start, and serves its two
// installer files.
// Start: dotnet run --project stubs/UpdateServer [-- <version> [http://localhost:5381/]]
// Point the program at it with the UpdateServerUrl setting.
using System.Net;
using System.Text;
using System.Text.Json;

namespace planet_tweaks.Stubs;

/// <summary>
/// Serves /releases/latest.json and /download/latest.exe and /download/nova.exe (a few KB each, sent
/// with Content-Length). Any other path is 404.
/// </summary>
public sealed class UpdateServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string version;
    private readonly int installerBytes;

    public string Prefix { get; }

    public UpdateServer(string prefix, string version, int installerBytes = 6 * 1024)
    {
        Prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        this.version = version;
        this.installerBytes = installerBytes;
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
        var response = context.Response;
        string path = context.Request.Url!.AbsolutePath;
        byte[] body;
        if (context.Request.HttpMethod == "GET" && path == "/releases/latest.json")
        {
            response.ContentType = "application/json";
            body = JsonSerializer.SerializeToUtf8Bytes(new
            {
                version,
                title = $"Release {version}",
                releaseDate = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                releaseNotes = $"• Planet Tweaks {version} served by the local update stand-in.",
                downloadUrl = Prefix + "download/latest.exe",
                novaDownloadUrl = Prefix + "download/nova.exe"
            });
        }
        else if (context.Request.HttpMethod == "GET" && path is "/download/latest.exe" or "/download/nova.exe")
        {
            response.ContentType = "application/octet-stream";
            body = Installer(Path.GetFileName(path));
        }
        else
        {
            response.StatusCode = 404;
            body = Encoding.UTF8.GetBytes("Not found");
        }
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
        response.Close();
    }

    /// <summary>A file of the configured size that names its edition and version at the start.</summary>
    private byte[] Installer(string name)
    {
        var bytes = new byte[installerBytes];
        byte[] header = Encoding.ASCII.GetBytes($"planet_tweaks stand-in installer {name} v{version}\n");
        Array.Copy(header, bytes, Math.Min(header.Length, bytes.Length));
        for (int i = header.Length; i < bytes.Length; i++) bytes[i] = (byte)(i % 251);
        return bytes;
    }
}
