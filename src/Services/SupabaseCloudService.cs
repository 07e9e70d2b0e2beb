using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace planet_tweaks.Services;

/// <summary>
/// Keeps the gamer profile in the account backend's gamer_profiles table, one row per email.
/// </summary>
public sealed class SupabaseCloudService
{
    private static readonly Lazy<SupabaseCloudService> lazy = new(() => new SupabaseCloudService());
    public static SupabaseCloudService Instance => lazy.Value;

    private readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    private SupabaseCloudService()
    {
    }

    /// <summary>
    /// Upserts the row of this email. Guests have no email, so nothing is sent for them. Callers
    /// often discard the task, so every failure ends as false, never as an exception.
    /// </summary>
    public async Task<bool> SyncGamerProfileAsync(string gamerTag, string email, string avatarId)
    {
        if (string.IsNullOrWhiteSpace(email)) return false;
        try
        {
            string endpoint = $"{FirebaseAuthService.BackendUrl.TrimEnd('/')}/rest/v1/gamer_profiles?on_conflict=email";
            var payload = new
            {
                gamer_tag = gamerTag,
                email = email.Trim(),
                avatar_id = avatarId,
                updated_at = DateTime.UtcNow.ToString("o")
            };
            using var req = new HttpRequestMessage(HttpMethod.Post, endpoint);
            req.Headers.Add("apikey", FirebaseAuthService.SupabaseAnonKey);
            // Merge-duplicates turns the insert into an update when the email already has a row.
            req.Headers.Add("Prefer", "resolution=merge-duplicates");
            req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
            using var response = await httpClient.SendAsync(req);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }
}
