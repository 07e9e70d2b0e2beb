/*
 * Exercises the account service (sign-up, sign-in, password reset, profile metadata, Google
 * browser sign-in) and the gamer_profiles sync against an AccountBackendServer on a free loopback
 * port. xUnit builds a new class instance per test, so each test gets its own server. The
 * constructor starts that server and points the shared AppSettings.Instance.AccountBackendUrl at
 * it, and Dispose puts the earlier URL back. Tests that need an unreachable backend repoint the
 * URL to a fresh FreePrefix address that nothing listens on. Every test signs up with a NewEmail
 * address, and the "AppData" collection makes xUnit run these tests serially with the other
 * classes that share the process-wide settings.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using planet_tweaks.Services;
using planet_tweaks.Stubs;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// Sign-in, reset, profile metadata and the gamer_profiles sync, against the account backend
/// stand-in on this machine.
/// </summary>
[Collection("AppData")]
public class AccountCloudTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor, so the server already owns its prefix when
    /// Start is called.
    /// </summary>
    private readonly AccountBackendServer backend = new(FreePrefix());
    /// <summary>
    /// Captured before the constructor overwrites the shared URL, so Dispose can restore whatever
    /// value the process had.
    /// </summary>
    private readonly string savedUrl = AppSettings.Instance.AccountBackendUrl;

    public AccountCloudTests()
    {
        // The server is started before the URL is published, so no request from the services can
        // reach a prefix that is not yet bound.
        backend.Start();
        AppSettings.Instance.AccountBackendUrl = backend.Prefix;
    }

    public void Dispose()
    {
        // Restored first, so even if disposing the server throws, later tests do not inherit this
        // test's URL.
        AppSettings.Instance.AccountBackendUrl = savedUrl;
        backend.Dispose();
    }

    /// <summary>A loopback address nothing listens on until a stand-in takes it.</summary>
    internal static string FreePrefix()
    {
        // Binding port 0 lets the OS pick an unused port. Stopping the listener releases it, so
        // the same address serves both as a prefix for a new server and as a dead endpoint.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The trailing slash matters because callers append paths directly, as in
        // $"{backend.Prefix}rest/v1/...".
        return $"http://127.0.0.1:{port}/";
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so every call yields a distinct address.
    /// </summary>
    private static string NewEmail() => $"gamer{Guid.NewGuid():N}@example.test";

    [Fact]
    public async Task SignUpLogsInAndSignInReadsTheGamerTag()
    {
        var auth = FirebaseAuthService.Instance;
        string email = NewEmail();

        // The arguments are email, password, gamer tag and avatar id; a successful sign-up also
        // leaves the session logged in with a token.
        var signUp = await auth.SignUpAsync(email, "secret1", "NovaAce", "fire");
        Assert.True(signUp.Success, signUp.ErrorMessage);
        Assert.True(auth.CurrentSession.IsLoggedIn);
        Assert.False(string.IsNullOrEmpty(auth.CurrentSession.IdToken));

        auth.SignOut();
        var signIn = await auth.SignInAsync(email, "secret1");
        Assert.True(signIn.Success, signIn.ErrorMessage);
        Assert.Equal("NovaAce", auth.CurrentSession.GamerTag);
        Assert.Equal("fire", auth.CurrentSession.AvatarId);
        Assert.Equal(email, auth.CurrentSession.Email);
    }

    [Fact]
    public async Task BackendRefusalsBecomeReadableMessages()
    {
        var auth = FirebaseAuthService.Instance;
        string email = NewEmail();
        // The first sign-up has to succeed so that the second one, with the same email, is a
        // duplicate.
        Assert.True((await auth.SignUpAsync(email, "secret1", "First", "planet")).Success);

        var wrongPassword = await auth.SignInAsync(email, "not-it");
        var duplicate = await auth.SignUpAsync(email, "secret2", "Second", "planet");

        // The exact wording is checked because these strings are what the user sees in place of
        // the backend's own error codes.
        Assert.Equal("Incorrect email or password.", wrongPassword.ErrorMessage);
        Assert.Equal("An account with this email already exists.", duplicate.ErrorMessage);
    }

    [Fact]
    public async Task ShortPasswordIsRefusedBeforeAnyRequest()
    {
        // With the backend down, a sent request would end as a network error instead.
        AppSettings.Instance.AccountBackendUrl = FreePrefix();

        // "12345" has five characters, one short of the minimum. Getting the length message
        // instead of a network error proves the check runs locally.
        var result = await FirebaseAuthService.Instance.SignUpAsync(NewEmail(), "12345", "Tiny", "planet");

        Assert.Equal("Password must be at least 6 characters long.", result.ErrorMessage);
    }

    [Fact]
    public async Task PasswordResetReportsWhetherTheBackendTookIt()
    {
        var auth = FirebaseAuthService.Instance;
        string email = NewEmail();
        await auth.SignUpAsync(email, "secret1", "Resetter", "planet");

        Assert.True(await auth.SendPasswordResetAsync(email));
        // After the URL moves to a port with no listener, the same call reports false instead of
        // throwing.
        AppSettings.Instance.AccountBackendUrl = FreePrefix();
        Assert.False(await auth.SendPasswordResetAsync(email));
    }

    [Fact]
    public async Task UpdateCloudProfileChangesTheAccountMetadata()
    {
        var auth = FirebaseAuthService.Instance;
        string email = NewEmail();
        var signUp = await auth.SignUpAsync(email, "secret1", "OldTag", "planet");

        // The update is authorised with the token from the sign-up session, not the current
        // session.
        Assert.True(await auth.UpdateCloudProfileAsync(signUp.Session.IdToken, "NewTag", "gemini"));

        auth.SignOut();
        // Signing in again re-reads the metadata, so the asserts below see what the backend
        // stored.
        await auth.SignInAsync(email, "secret1");
        Assert.Equal("NewTag", auth.CurrentSession.GamerTag);
        Assert.Equal("gemini", auth.CurrentSession.AvatarId);
    }

    [Fact]
    public async Task GoogleCallbackTakesOnlyATokenTheBackendIssued()
    {
        var auth = FirebaseAuthService.Instance;
        string email = NewEmail();
        var signUp = await auth.SignUpAsync(email, "secret1", "Googler", "planet");
        auth.SignOut();
        // A script stands in for the browser opener, so the sign-in starts its local callback.
        string bin = Path.Combine(TestEnvironment.DataHome, "bin");
        Directory.CreateDirectory(bin);
        // The script only has a shebang, so "opening the browser" exits at once without doing
        // anything.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\n");
        // File.SetUnixFileMode throws on Windows, so this test can only run on Unix-like systems.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        // Prepending the folder makes PATH lookup find this script before any real xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            // Bounds the wait for the callback to ten seconds, so the test ends if the sign-in
            // never completes.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // Not awaited yet: the sign-in must be waiting on its callback while the posts below
            // are sent.
            var signIn = auth.SignInWithGoogleBrowserAsync(cts.Token);
            using var client = new HttpClient();
            string Body(string token) => JsonSerializer.Serialize(new { idToken = token, email = "intruder@example.test", displayName = "Googler" });

            // 51789 is the fixed port the Google sign-in listens on for its callback.
            using var forged = await client.PostAsync("http://127.0.0.1:51789/callback", new StringContent(Body("forged")));
            // The forged token is refused with 401 and the sign-in keeps waiting, so only the next
            // post can complete it.
            Assert.Equal(HttpStatusCode.Unauthorized, forged.StatusCode);
            using var real = await client.PostAsync("http://127.0.0.1:51789/callback", new StringContent(Body(signUp.Session.IdToken)));

            Assert.True((await signIn).Success);
            Assert.Equal(email, auth.CurrentSession.Email);
        }
        finally
        {
            // Runs even when an assert fails, so the fake opener does not leak into later tests.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task SyncStoresTheProfileRowThenUpdatesIt()
    {
        string email = NewEmail();

        Assert.True(await SupabaseCloudService.Instance.SyncGamerProfileAsync("FirstTag", email, "planet"));
        // A second call with the same email but a new tag and avatar must update the stored row.
        Assert.True(await SupabaseCloudService.Instance.SyncGamerProfileAsync("SecondTag", email, "brodie"));

        using var client = new HttpClient();
        // This is a PostgREST-style filter (column=eq.value) sent with an apikey header, read
        // directly from the backend.
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{backend.Prefix}rest/v1/gamer_profiles?email=eq.{email}");
        request.Headers.Add("apikey", "test");
        using var response = await client.SendAsync(request);
        using var rows = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        // Exactly one row proves the second sync updated the first row instead of adding another.
        var row = Assert.Single(rows.RootElement.EnumerateArray());
        Assert.Equal("SecondTag", row.GetProperty("gamer_tag").GetString());
        Assert.Equal("brodie", row.GetProperty("avatar_id").GetString());
    }

    [Fact]
    public async Task SyncWithoutEmailOrBackendIsFalse()
    {
        // An email that is only whitespace gives false.
        Assert.False(await SupabaseCloudService.Instance.SyncGamerProfileAsync("Guest", "  ", "planet"));
        AppSettings.Instance.AccountBackendUrl = FreePrefix();
        // An unreachable backend also gives false rather than an exception.
        Assert.False(await SupabaseCloudService.Instance.SyncGamerProfileAsync("Tag", NewEmail(), "planet"));
    }
}
