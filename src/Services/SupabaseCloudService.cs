namespace planet_tweaks.Services;

/// <summary>
/// Keeps the gamer profile in the account backend.
/// </summary>
public sealed class SupabaseCloudService
{
    public static SupabaseCloudService Instance => throw new NotImplementedException();

    public Task<bool> SyncGamerProfileAsync(string gamerTag, string email, string avatarId) => throw new NotImplementedException();
}
