/*
 * Keeps the app's sign-in state as one process-wide session object, stored as JSON under the local
 * application data folder and mirrored into the gamer tag held in AppSettings. Email sign-up,
 * email sign-in, password reset and profile metadata updates call a Supabase-style auth REST API
 * at BackendUrl. Google sign-in runs a loopback HttpListener: a browser page posts its tokens to
 * it, and the token is then checked against the backend. Each path that changes the session
 * replaces or edits CurrentSession, writes it with SaveSession, usually pushes the tag to
 * AppSettings and the cloud profile service, and then raises AuthStateChanged. The tag
 * "PlanetGamer", compared case-insensitively, acts as the default value, and most paths avoid
 * letting it overwrite a custom tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Diagnostics;
using System.Threading.Tasks;

namespace planet_tweaks.Services
{
    /// <summary>
    /// Reachable only through Instance because the constructor is private. No locking guards
    /// CurrentSession, and the Google sign-in listener replaces it from a thread-pool task while
    /// other calls run on their callers' threads.
    /// </summary>
    public sealed class FirebaseAuthService
    {
        /// <summary>
        /// Fallback for BackendUrl. The Google sign-in HTML page embeds its own literal address and
        /// key, so it reads neither this constant nor BackendUrl.
        /// </summary>
        public const string SupabaseUrl = "https://cloud-backend.example";
        /// <summary>
        /// Sent as the apikey header on every auth request in this class, including token
        /// verification and metadata updates. Requests that act for a user also carry that user's
        /// access token as a Bearer header.
        /// </summary>
        public const string SupabaseAnonKey = "YOUR_SUPABASE_ANON_KEY";

        /// <summary>
        /// The account backend the requests go to: the AccountBackendUrl setting, or SupabaseUrl when
        /// it is blank.
        /// </summary>
        public static string BackendUrl => string.IsNullOrWhiteSpace(AppSettings.Instance.AccountBackendUrl) ? SupabaseUrl : AppSettings.Instance.AccountBackendUrl;
        
        [Obsolete("Migrated to Supabase Auth.")]
        public const string FirebaseApiKey = "";
        [Obsolete("Migrated to Supabase Auth.")]
        public const string FirebaseProjectId = "YOUR_FIREBASE_PROJECT_ID";

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode builds the instance once, even if
        /// several threads read Instance first. That first read runs the constructor, which reads
        /// the session file synchronously.
        /// </summary>
        private static readonly Lazy<FirebaseAuthService> lazy = new Lazy<FirebaseAuthService>(() => new FirebaseAuthService());
        public static FirebaseAuthService Instance => lazy.Value;

        /// <summary>
        /// One client shared by every request here. The 15-second timeout covers sign-up, sign-in,
        /// reset, metadata updates and the Google token check. A timeout surfaces as an exception,
        /// which each auth method turns into its failure result.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient 
        { 
            Timeout = TimeSpan.FromSeconds(15) 
        };

        /// <summary>
        /// Full path of user_session.json under LocalApplicationData\PlanetTweaks. It is fixed in
        /// the constructor and then read, written and deleted by the session methods.
        /// </summary>
        private readonly string sessionPath;

        /// <summary>
        /// Raised with CurrentSession after each change made here, once the session has been
        /// written. Handlers run synchronously on the thread that made the change; for Google
        /// sign-in that is a thread-pool thread, not the caller's.
        /// </summary>
        public event Action<UserSession>? AuthStateChanged;
        /// <summary>
        /// Starts as an empty UserSession and is replaced by LoadSession during construction. Every
        /// assignment in this class stores a non-null object, so after construction it is never
        /// null.
        /// </summary>
        public UserSession CurrentSession { get; private set; } = new UserSession();

        /// <summary>
        /// Runs once, through the lazy Instance. sessionPath must be set before LoadSession, which
        /// reads it.
        /// </summary>
        private FirebaseAuthService()
        {
            sessionPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PlanetTweaks",
                "user_session.json");
            LoadSession();
        }

        /// <summary>
        /// Rebuilds CurrentSession from disk. A readable file that deserializes to an object wins.
        /// A missing file, invalid JSON, a literal null or any exception leads to a fresh guest
        /// session instead. In both cases a custom tag from the settings takes precedence over any
        /// other tag.
        /// </summary>
        public void LoadSession()
        {
            try
            {
                // Read before the file so it can override the stored tag. Null means the settings
                // hold no custom tag.
                string? savedTag = TryReadSettingsGamerTag();

                if (System.IO.File.Exists(sessionPath))
                {
                    string json = System.IO.File.ReadAllText(sessionPath);
                    // JsonSerializer returns null for the JSON literal null; that case falls
                    // through to the guest default instead of storing null.
                    UserSession? loaded = JsonSerializer.Deserialize<UserSession>(json);
                    if (loaded != null)
                    {
                        // Override saved gamer tag if app_settings.json holds a manual custom tag, or if user session holds default "PlanetGamer"
                        if (!string.IsNullOrWhiteSpace(savedTag) && !savedTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: the settings hold "Nova" and the file holds "Rex", so the
                            // session loads as "Nova". A real custom tag in the settings beats
                            // whatever tag was stored with the session.
                            loaded.GamerTag = savedTag;
                        }
                        else if (string.IsNullOrWhiteSpace(loaded.GamerTag) || loaded.GamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                        {
                            // Reached when the settings give no custom tag and the stored tag is
                            // blank or some casing of PlanetGamer. A blank stored tag becomes
                            // PlanetGamer unless the settings supply one.
                            loaded.GamerTag = !string.IsNullOrWhiteSpace(savedTag) ? savedTag : "PlanetGamer";
                        }
                        
                        // Any other stored tag is kept as is. Returning here skips the guest
                        // fallback below.
                        CurrentSession = loaded;
                        return;
                    }
                }
            }
            catch
            {
                // Fallback
            }

            // savedTag is scoped to the try block, so the tag is read again for the fallback
            // session.
            string? fallbackTag = TryReadSettingsGamerTag();

            // Default to a non-authenticated Guest session falling back to existing or default PlanetGamer tag
            CurrentSession = new UserSession
            {
                IsLoggedIn = false,
                IsGuest = true,
                GamerTag = !string.IsNullOrWhiteSpace(fallbackTag) ? fallbackTag : "PlanetGamer",
                AvatarId = "planet"
            };
        }

        /// <summary>
        /// Returns the trimmed custom gamer tag, or null when none is set or it is the default. The
        /// in-memory AppSettings value is checked first; only if that gives nothing is
        /// app_settings.json parsed directly for a CustomGamerTag property. Any error yields null,
        /// including a non-string CustomGamerTag value that makes GetString throw.
        /// </summary>
        private static string? TryReadSettingsGamerTag()
        {
            try
            {
                if (AppSettings.Instance != null &&
                    !string.IsNullOrWhiteSpace(AppSettings.Instance.CustomGamerTag) &&
                    !AppSettings.Instance.CustomGamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                {
                    // Trimmed here, so callers never get leading or trailing spaces from the
                    // setting.
                    return AppSettings.Instance.CustomGamerTag.Trim();
                }

                // Same folder as the session file. The file is read as raw JSON, so a tag stored
                // on disk is still found when the in-memory value is blank or default.
                string path = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PlanetTweaks",
                    "app_settings.json");

                if (System.IO.File.Exists(path))
                {
                    using JsonDocument doc = JsonDocument.Parse(System.IO.File.ReadAllText(path));
                    // Only a top-level property with exactly this name is read; every other
                    // setting in the file is ignored.
                    if (doc.RootElement.TryGetProperty("CustomGamerTag", out var custElem))
                    {
                        string? tag = custElem.GetString();
                        if (!string.IsNullOrWhiteSpace(tag) && !tag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                        {
                            return tag.Trim();
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Writes CurrentSession as indented JSON to sessionPath, creating the PlanetTweaks folder
        /// on first use. WriteAllText replaces the whole file. Failures are swallowed, so callers
        /// carry on with the in-memory session even when nothing reached disk.
        /// </summary>
        public void SaveSession()
        {
            try
            {
                string? directory = System.IO.Path.GetDirectoryName(sessionPath);
                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string json = JsonSerializer.Serialize(CurrentSession, new JsonSerializerOptions { WriteIndented = true });
                System.IO.File.WriteAllText(sessionPath, json);
            }
            catch
            {
                // Silent error handle
            }
        }

        /// <summary>
        /// Switches to a guest session that is not logged in and marks onboarding complete. Tag
        /// precedence is: a non-default argument, then a custom settings tag, then the current
        /// session's tag, then PlanetGamer. Example: ContinueAsGuest(null) with settings "Nova"
        /// gives "Nova"; with default settings and a current tag "Rex" it gives "Rex".
        /// </summary>
        public void ContinueAsGuest(string? gamerTag = null, string? avatarId = null)
        {
            // A null argument is treated like an empty one, so it falls into the lookup below.
            string resolvedTag = gamerTag ?? string.Empty;

            if (string.IsNullOrWhiteSpace(resolvedTag) || resolvedTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
            {
                // Unlike TryReadSettingsGamerTag, this consults only the in-memory setting and
                // does not trim it.
                string? settingsTag = AppSettings.Instance.CustomGamerTag;
                if (!string.IsNullOrWhiteSpace(settingsTag) && !settingsTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                {
                    resolvedTag = settingsTag;
                }
                else if (!string.IsNullOrWhiteSpace(CurrentSession?.GamerTag))
                {
                    // This branch accepts any non-blank current tag, including PlanetGamer itself.
                    resolvedTag = CurrentSession.GamerTag;
                }
                else
                {
                    resolvedTag = "PlanetGamer";
                }
            }

            // Email, tokens and LocalId are left at their UserSession defaults, which drops any
            // logged-in identity. The avatar id and custom avatar path carry over when no new
            // avatar is given.
            CurrentSession = new UserSession
            {
                IsLoggedIn = false,
                IsGuest = true,
                HasCompletedOnboarding = true,
                GamerTag = resolvedTag,
                AvatarId = string.IsNullOrWhiteSpace(avatarId) ? (CurrentSession?.AvatarId ?? "planet") : avatarId,
                CustomAvatarPath = CurrentSession?.CustomAvatarPath ?? string.Empty
            };
            // Saved before the settings write and the event, so when the write succeeds the file
            // already holds the guest session by the time handlers run.
            SaveSession();

            // A default tag is not written to the settings, so an existing custom tag there
            // survives.
            if (!string.IsNullOrWhiteSpace(resolvedTag) && !resolvedTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    AppSettings.Instance.CustomGamerTag = resolvedTag;
                    // SaveAsync is started but not awaited. The try catches only exceptions thrown
                    // before it returns, and its completion is not observed here.
                    AppSettings.Instance.SaveAsync();
                }
                catch { }
            }

            AuthStateChanged?.Invoke(CurrentSession);
        }

        /// <summary>
        /// Resets to the default guest identity: tag PlanetGamer, the planet avatar, and no custom
        /// avatar, email, id or tokens. Onboarding stays marked complete.
        /// </summary>
        public void SignOut()
        {
            try
            {
                // The file is deleted first, but SaveSession below writes the new guest session
                // back to the same path. After sign-out the file therefore exists again and holds
                // guest data.
                if (System.IO.File.Exists(sessionPath))
                {
                    System.IO.File.Delete(sessionPath);
                }
            }
            catch { }
            
            CurrentSession = new UserSession
            {
                IsLoggedIn = false,
                IsGuest = true,
                HasCompletedOnboarding = true,
                GamerTag = "PlanetGamer",
                AvatarId = "planet",
                CustomAvatarPath = string.Empty,
                Email = string.Empty,
                LocalId = string.Empty,
                IdToken = string.Empty,
                RefreshToken = string.Empty
            };
            try
            {
                // Sign-out writes the default tag into the settings on purpose, so the next
                // LoadSession or ContinueAsGuest finds no custom tag there.
                AppSettings.Instance.CustomGamerTag = "PlanetGamer";
                AppSettings.Instance.SaveAsync();
            }
            catch { }
            SaveSession();
            AuthStateChanged?.Invoke(CurrentSession);
        }

        // ─── CUSTOM PROFILE AVATAR ───────────────────────────────────────────
        public bool SetCustomAvatar(string sourceFilePath)
        {
            // Copies the chosen image into the app's data folder and points the session at the
            // copy, so the source file can later move or be deleted. Returns false when the source
            // is missing or any step throws, including an AuthStateChanged handler.
            try
            {
                if (!System.IO.File.Exists(sourceFilePath)) return false;

                string appDataDir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PlanetTweaks");
                
                if (!Directory.Exists(appDataDir))
                {
                    Directory.CreateDirectory(appDataDir);
                }

                // The extension is kept, in lower case, so the copy stays the same image type; a
                // file without an extension is stored as .png. Example: Photo.JPG becomes
                // user_avatar_<ticks>.jpg.
                string extension = System.IO.Path.GetExtension(sourceFilePath).ToLowerInvariant();
                if (string.IsNullOrWhiteSpace(extension)) extension = ".png";
                
                // UTC ticks give successive avatars distinct file names, so a new copy does not
                // replace the file the session points to. The overwrite flag on Copy matters only
                // if a name clashes.
                string destFileName = $"user_avatar_{DateTime.UtcNow.Ticks}{extension}";
                string destPath = System.IO.Path.Combine(appDataDir, destFileName);

                System.IO.File.Copy(sourceFilePath, destPath, true);

                CurrentSession.CustomAvatarPath = destPath;
                SaveSession();
                AuthStateChanged?.Invoke(CurrentSession);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void RemoveCustomAvatar()
        {
            // Only the session's reference is cleared; the copied image file stays in the data
            // folder.
            CurrentSession.CustomAvatarPath = string.Empty;
            SaveSession();
            AuthStateChanged?.Invoke(CurrentSession);
        }

        // ─── PROFILE UPDATE ──────────────────────────────────────────────────
        public void UpdateProfile(string gamerTag, string avatarId, string? customAvatarPath = null)
        {
            // Blank tags are ignored outright: nothing is saved, synced or raised.
            if (string.IsNullOrWhiteSpace(gamerTag)) return;

            // Stops a custom tag from being replaced by the default. Example:
            // UpdateProfile("PlanetGamer", ...) while the session holds "Nova" returns without
            // changing the avatar either. When the session tag is itself blank or default, the
            // default tag is accepted.
            if (gamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase) && 
                CurrentSession != null && 
                !string.IsNullOrWhiteSpace(CurrentSession.GamerTag) && 
                !CurrentSession.GamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
            {
                return; // Skip overwrite with default
            }

            if (CurrentSession == null) CurrentSession = new UserSession();
            
            CurrentSession.GamerTag = gamerTag;
            CurrentSession.AvatarId = avatarId;
            // Null keeps the existing custom avatar path, while an empty string clears it.
            if (customAvatarPath != null)
            {
                CurrentSession.CustomAvatarPath = customAvatarPath;
            }
            SaveSession();

            // Sync tag back to global AppSettings safely
            try
            {
                // Unlike ContinueAsGuest, this writes the tag to the settings even when it is the
                // default. Because of the guard above, that only happens when the session tag was
                // already default.
                AppSettings.Instance.CustomGamerTag = gamerTag;
                AppSettings.Instance.SaveAsync();
            }
            catch { }

            // Explicit write-back to disk for max stability
            try
            {
                // Patches app_settings.json directly. The file is read into a map of keys to
                // JsonElement, only CustomGamerTag is replaced, and all other keys are written
                // back re-indented. Nothing is created when the file is absent.
                string settingsPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PlanetTweaks",
                    "app_settings.json");
                if (System.IO.File.Exists(settingsPath))
                {
                    string rawJson = System.IO.File.ReadAllText(settingsPath);
                    // A body that is the JSON literal null deserializes to null and is replaced by
                    // an empty map, so the file then holds only CustomGamerTag.
                    var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(rawJson) ?? new Dictionary<string, JsonElement>();
                    dict["CustomGamerTag"] = JsonSerializer.SerializeToElement(gamerTag);
                    System.IO.File.WriteAllText(settingsPath, JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true }));
                }
            }
            catch { }

            // Sync profile tag and current avatar state to Supabase cloud
            SupabaseCloudService.Instance.SyncGamerProfileAsync(gamerTag, CurrentSession?.Email ?? string.Empty, avatarId);

            // Async sync to Supabase cloud in background
            if (CurrentSession?.IsLoggedIn == true && !string.IsNullOrWhiteSpace(CurrentSession.IdToken))
            {
                // Fire-and-forget, and only for a logged-in session with a token. UpdateProfile
                // returns before the metadata PUT completes, and its result is not checked.
                _ = UpdateCloudProfileAsync(CurrentSession.IdToken, gamerTag, avatarId);
            }

            if (CurrentSession != null)
            {
                AuthStateChanged?.Invoke(CurrentSession);
            }
        }

        // ─── SIGN UP (SUPABASE AUTH) ──────────────────────────────────────────
        public async Task<AuthResult> SignUpAsync(string email, string password, string gamerTag, string avatarId)
        {
            // Any exception in the whole flow returns a failure labelled as a network error. That
            // includes an HttpClient timeout and a success body that fails to parse.
            try
            {
                // Trimmed before validation, so the stored session email has no surrounding
                // spaces. A null email throws here and is reported through the catch.
                email = email.Trim();
                // Only the presence of '@' is checked. The backend applies its own rules, and its
                // rejection comes back through FormatSupabaseError.
                if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                {
                    return AuthResult.Fail("Please enter a valid email address.");
                }
                // Six characters is the same minimum that FormatSupabaseError reports for a
                // weak_password reply.
                if (string.IsNullOrWhiteSpace(password) || password.Length < 6)
                {
                    return AuthResult.Fail("Password must be at least 6 characters long.");
                }

                // TrimEnd('/') lets the configured backend URL end with or without a slash. The
                // tag and avatar go into data, which the auth service keeps as user metadata;
                // SignInAsync later reads it back from user_metadata.
                string endpoint = $"{BackendUrl.TrimEnd('/')}/auth/v1/signup";
                var payload = new
                {
                    email = email,
                    password = password,
                    data = new
                    {
                        gamer_tag = gamerTag,
                        avatar_id = avatarId
                    }
                };

                using var req = new HttpRequestMessage(HttpMethod.Post, endpoint);
                req.Headers.Add("apikey", SupabaseAnonKey);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                var response = await httpClient.SendAsync(req);
                var body = await response.Content.ReadAsStringAsync();

                // The body is read before this check, so a non-2xx reply can be turned into a
                // readable message.
                if (!response.IsSuccessStatusCode)
                {
                    return AuthResult.Fail(FormatSupabaseError(body));
                }

                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;

                // Missing token fields become empty strings rather than failing. A reply without a
                // session therefore still produces a logged-in session whose IdToken is empty.
                string supAccessToken = root.TryGetProperty("access_token", out var tokenElem) ? tokenElem.GetString() ?? "" : "";
                string supRefreshToken = root.TryGetProperty("refresh_token", out var refreshElem) ? refreshElem.GetString() ?? "" : "";
                
                string localId = string.Empty;
                // The user id comes from a nested user object when there is one, otherwise from an
                // id on the root object itself.
                if (root.TryGetProperty("user", out var userElem))
                {
                    localId = userElem.TryGetProperty("id", out var idElem) ? idElem.GetString() ?? "" : "";
                }
                else if (root.TryGetProperty("id", out var directIdElem))
                {
                    localId = directIdElem.GetString() ?? "";
                }

                // Sync profile to Supabase gamer profiles table
                SupabaseCloudService.Instance.SyncGamerProfileAsync(gamerTag, email, avatarId);

                // Built from the arguments, not from the server reply, so the stored tag and
                // avatar are exactly what was passed in. Only the custom avatar path is carried
                // over from the previous session.
                CurrentSession = new UserSession
                {
                    IsLoggedIn = true,
                    IsGuest = false,
                    HasCompletedOnboarding = true,
                    Email = email,
                    LocalId = localId,
                    IdToken = supAccessToken,
                    RefreshToken = supRefreshToken,
                    GamerTag = gamerTag,
                    AvatarId = avatarId,
                    CustomAvatarPath = CurrentSession?.CustomAvatarPath ?? string.Empty
                };
                SaveSession();
                try
                {
                    AppSettings.Instance.CustomGamerTag = gamerTag;
                    AppSettings.Instance.SaveAsync();
                }
                catch { }
                AuthStateChanged?.Invoke(CurrentSession);

                return AuthResult.Ok(CurrentSession);
            }
            catch (Exception ex)
            {
                return AuthResult.Fail("Network error during sign-up: " + ex.Message);
            }
        }

        // ─── SIGN IN (SUPABASE AUTH) ──────────────────────────────────────────
        public async Task<AuthResult> SignInAsync(string email, string password)
        {
            try
            {
                email = email.Trim();
                if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                {
                    return AuthResult.Fail("Please enter a valid email address.");
                }
                // There is no length rule here, unlike sign-up; any non-blank password is sent.
                if (string.IsNullOrWhiteSpace(password))
                {
                    return AuthResult.Fail("Please enter your password.");
                }

                // Password grant on the token endpoint. The reply carries the tokens plus the user
                // object read below.
                string endpoint = $"{BackendUrl.TrimEnd('/')}/auth/v1/token?grant_type=password";
                var payload = new
                {
                    email = email,
                    password = password
                };

                using var req = new HttpRequestMessage(HttpMethod.Post, endpoint);
                req.Headers.Add("apikey", SupabaseAnonKey);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                var response = await httpClient.SendAsync(req);
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    return AuthResult.Fail(FormatSupabaseError(body));
                }

                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;

                string supAccessToken = root.TryGetProperty("access_token", out var tokenElem) ? tokenElem.GetString() ?? "" : "";
                string supRefreshToken = root.TryGetProperty("refresh_token", out var refreshElem) ? refreshElem.GetString() ?? "" : "";

                // Supabase returns the user's metadata under 'user' -> 'user_metadata'
                string localId = string.Empty;
                string? gamerTag = null;
                // Defaults for a reply without user metadata: no tag, and the planet avatar.
                string avatarId = "planet";

                if (root.TryGetProperty("user", out var userElem))
                {
                    localId = userElem.TryGetProperty("id", out var idElem) ? idElem.GetString() ?? "" : "";

                    if (userElem.TryGetProperty("user_metadata", out var metaElem))
                    {
                        if (metaElem.TryGetProperty("gamer_tag", out var tagElem))
                        {
                            // GetString returns null for a JSON null and throws for a non-string
                            // value; a throw ends in the network-error result.
                            gamerTag = tagElem.GetString();
                        }
                        if (metaElem.TryGetProperty("avatar_id", out var avElem))
                        {
                            avatarId = avElem.GetString() ?? "planet";
                        }
                    }
                }

                // Smart resolution of gamer tag if metadata lacks it
                if (string.IsNullOrWhiteSpace(gamerTag) || gamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                {
                    // Fallback order when the metadata gives no custom tag: the settings tag, then
                    // a non-default current session tag, then the part of the email before '@'.
                    // Example: with only defaults around, an email whose local part is ana gives
                    // "ana".
                    string? settingsTag = AppSettings.Instance.CustomGamerTag;
                    if (!string.IsNullOrWhiteSpace(settingsTag) && !settingsTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                    {
                        gamerTag = settingsTag;
                    }
                    else if (!string.IsNullOrWhiteSpace(CurrentSession?.GamerTag) && !CurrentSession.GamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                    {
                        gamerTag = CurrentSession.GamerTag;
                    }
                    else if (!string.IsNullOrWhiteSpace(email) && email.Contains('@'))
                    {
                        // Split keeps the text before the first '@'. An email starting with '@'
                        // therefore yields an empty tag.
                        gamerTag = email.Split('@')[0];
                    }
                    else
                    {
                        gamerTag = "PlanetGamer";
                    }
                }

                // Sync to global settings and cloud dashboard
                if (!string.IsNullOrWhiteSpace(gamerTag) && !gamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrWhiteSpace(supAccessToken))
                    {
                        // Fire-and-forget: sign-in does not wait for the metadata PUT and ignores
                        // its result.
                        _ = UpdateCloudProfileAsync(supAccessToken, gamerTag, avatarId);
                    }
                    SupabaseCloudService.Instance.SyncGamerProfileAsync(gamerTag, email, avatarId);
                    AppSettings.Instance.CustomGamerTag = gamerTag;
                    AppSettings.Instance.Save();
                }

                CurrentSession = new UserSession
                {
                    IsLoggedIn = true,
                    IsGuest = false,
                    HasCompletedOnboarding = true,
                    Email = email,
                    LocalId = localId,
                    IdToken = supAccessToken,
                    RefreshToken = supRefreshToken,
                    GamerTag = gamerTag,
                    AvatarId = avatarId,
                    CustomAvatarPath = CurrentSession?.CustomAvatarPath ?? string.Empty
                };
                SaveSession();
                AuthStateChanged?.Invoke(CurrentSession);

                return AuthResult.Ok(CurrentSession);
            }
            catch (Exception ex)
            {
                return AuthResult.Fail("Network error during sign-in: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the backend to send a recovery email. It returns only whether the request got a 2xx
        /// reply. No email format check is made, and any exception, such as a null email or a
        /// timeout, gives false.
        /// </summary>
        public async Task<bool> SendPasswordResetAsync(string email)
        {
            try
            {
                string endpoint = $"{BackendUrl.TrimEnd('/')}/auth/v1/recover";
                var payload = new { email = email.Trim() };

                using var req = new HttpRequestMessage(HttpMethod.Post, endpoint);
                req.Headers.Add("apikey", SupabaseAnonKey);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                var response = await httpClient.SendAsync(req);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        // ─── GOOGLE SIGN-IN VIA SUPABASE AUTH ──────────────────────────────────
        public async Task<AuthResult> SignInWithGoogleBrowserAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Signs in through the system browser. A local HttpListener receives the session from
            // a sign-in page, the token is confirmed with the backend, and the result is handed
            // back through a TaskCompletionSource. The wait ends on whichever comes first:
            // success, the 120-second timeout, or the caller's cancellation.
            try
            {
                // Use IPv4 loopback address to guarantee prefix matching with localhost on Windows browser origin calls
                const int port = 51789;
                // The same fixed port is also passed to the login portal in its query string.
                string loopbackUrl = $"http://127.0.0.1:{port}/";
                string webAuthUrl = $"https://login-portal.example/login.html?port={port}";

                using var listener = new HttpListener();
                listener.Prefixes.Add(loopbackUrl);
                // Start throws if the port is taken or the prefix cannot be registered. That lands
                // in the outer catch as a Google sign-in error.
                listener.Start();

                // Launch browser
                try
                {
                    // UseShellExecute opens the URL in the default browser. If that fails, the
                    // loopback URL is opened instead, and this listener serves the same sign-in
                    // page there.
                    Process.Start(new ProcessStartInfo { FileName = webAuthUrl, UseShellExecute = true });
                }
                catch
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = loopbackUrl, UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        listener.Stop();
                        return AuthResult.Fail("Failed to launch web browser: " + ex.Message);
                    }
                }

                // Completed once, by whichever outcome comes first. TrySetResult ignores later
                // attempts, so a timeout firing after success does not overwrite the result.
                var tcs = new TaskCompletionSource<AuthResult>();
                using var timeoutCts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(120));
                using var combinedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

                // On timeout or cancellation the waiting caller gets a failure. Stopping the
                // listener makes the pending GetContextAsync throw, which ends the loop.
                combinedCts.Token.Register(() =>
                {
                    tcs.TrySetResult(AuthResult.Fail("Google authentication timed out or was cancelled."));
                    try { listener.Stop(); } catch { }
                });

                // Requests are served one at a time on a thread-pool task that the method does not
                // await. Session changes and AuthStateChanged below therefore run on that thread.
                _ = Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            var context = await listener.GetContextAsync();
                            var request = context.Request;
                            var response = context.Response;

                            // Only the sign-in page itself (served here, or by the login portal) may post the session.
                            string origin = request.Headers["Origin"] ?? string.Empty;
                            // Accepted origins are: no Origin header at all, the loopback origin
                            // without its trailing slash, and the scheme and host of the login
                            // portal. Only a non-empty accepted origin is echoed back in the CORS
                            // header.
                            bool trustedOrigin = origin.Length == 0 || origin == loopbackUrl.TrimEnd('/') || origin == new Uri(webAuthUrl).GetLeftPart(UriPartial.Authority);
                            if (origin.Length > 0 && trustedOrigin) response.AddHeader("Access-Control-Allow-Origin", origin);
                            response.AddHeader("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
                            response.AddHeader("Access-Control-Allow-Headers", "Content-Type, Authorization");
                            // Answers the private-network preflight that browsers send before a
                            // public page may call a loopback address.
                            response.AddHeader("Access-Control-Allow-Private-Network", "true");

                            // CORS preflight: reply 200 with the headers above and no body, then
                            // wait for the real request.
                            if (request.HttpMethod == "OPTIONS")
                            {
                                response.StatusCode = 200;
                                response.OutputStream.Close();
                                continue;
                            }

                            // The page is served at the root or at /login, for the fallback case
                            // where the browser opened the loopback URL.
                            if (request.HttpMethod == "GET" && (request.Url?.AbsolutePath == "/" || request.Url?.AbsolutePath == "/login"))
                            {
                                string html = GetGoogleAuthPageHtml();
                                byte[] buffer = Encoding.UTF8.GetBytes(html);
                                response.ContentType = "text/html; charset=utf-8";
                                response.ContentLength64 = buffer.Length;
                                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                                response.OutputStream.Close();
                            }
                            else if (request.HttpMethod == "POST" && request.Url?.AbsolutePath == "/callback")
                            {
                                using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
                                string bodyJson = await reader.ReadToEndAsync();

                                // A body that is not JSON throws here. The loop's catch then stops
                                // serving without a reply, and the caller waits for the timeout or
                                // cancellation.
                                using var doc = JsonDocument.Parse(bodyJson);
                                var root = doc.RootElement;

                                // The posted email and localId are provisional and are overwritten
                                // from the backend's reply below. The displayName and refresh
                                // token are used as posted.
                                string idToken = root.TryGetProperty("idToken", out var idTokenElem) ? idTokenElem.GetString() ?? "" : "";
                                string refreshToken = root.TryGetProperty("refreshToken", out var refreshTokenElem) ? refreshTokenElem.GetString() ?? "" : "";
                                string email = root.TryGetProperty("email", out var emailElem) ? emailElem.GetString() ?? "" : "";
                                string displayName = root.TryGetProperty("displayName", out var displayNameElem) ? displayNameElem.GetString() ?? "" : "";
                                string localId = root.TryGetProperty("localId", out var localIdElem) ? localIdElem.GetString() ?? "" : "";

                                // The token must be one the backend issued; the account it names is the identity.
                                using var verifyReq = new HttpRequestMessage(HttpMethod.Get, $"{BackendUrl.TrimEnd('/')}/auth/v1/user");
                                verifyReq.Headers.Add("apikey", SupabaseAnonKey);
                                verifyReq.Headers.Add("Authorization", "Bearer " + idToken);
                                // The verification call is made only for an accepted origin and a
                                // non-empty token. Otherwise verifyResp stays null, and the check
                                // below treats that as a failure.
                                using var verifyResp = trustedOrigin && idToken.Length > 0 ? await httpClient.SendAsync(verifyReq) : null;
                                // A rejected request gets 401 and the loop keeps listening, so the
                                // page can retry until the timeout.
                                if (verifyResp?.IsSuccessStatusCode != true)
                                {
                                    response.StatusCode = 401;
                                    response.OutputStream.Close();
                                    continue;
                                }
                                using var userDoc = JsonDocument.Parse(await verifyResp.Content.ReadAsStringAsync());
                                // Identity comes from the verified account. A missing email or id
                                // there leaves that field empty; the posted values are not used as
                                // a fallback.
                                email = userDoc.RootElement.TryGetProperty("email", out var userEmailElem) ? userEmailElem.GetString() ?? "" : "";
                                localId = userDoc.RootElement.TryGetProperty("id", out var userIdElem) ? userIdElem.GetString() ?? "" : "";

                                string settingsTag = AppSettings.Instance.CustomGamerTag;
                                // Tag order: the page's displayName unless it is the default, then
                                // a custom settings tag, then the email's local part, then
                                // PlanetGamer. Example: displayName "PlanetGamer", default
                                // settings and a verified email with local part kai give "kai".
                                string resolvedTag = !string.IsNullOrWhiteSpace(displayName) && !displayName.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase)
                                    ? displayName
                                    : (!string.IsNullOrWhiteSpace(settingsTag) && !settingsTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase)
                                        ? settingsTag
                                        : (!string.IsNullOrWhiteSpace(email) && email.Contains('@') ? email.Split('@')[0] : "PlanetGamer"));

                                // The avatar id and custom avatar path are kept from the previous
                                // session, while the tag and identity are replaced.
                                CurrentSession = new UserSession
                                {
                                    IsLoggedIn = true,
                                    IsGuest = false,
                                    HasCompletedOnboarding = true,
                                    Email = email,
                                    GamerTag = resolvedTag,
                                    AvatarId = CurrentSession?.AvatarId ?? "planet",
                                    CustomAvatarPath = CurrentSession?.CustomAvatarPath ?? string.Empty,
                                    LocalId = localId,
                                    IdToken = idToken,
                                    RefreshToken = refreshToken
                                };

                                SaveSession();
                                try
                                {
                                    AppSettings.Instance.CustomGamerTag = resolvedTag;
                                    AppSettings.Instance.SaveAsync();
                                }
                                catch { }

                                // Sync profile to Supabase gamer profiles table
                                SupabaseCloudService.Instance.SyncGamerProfileAsync(resolvedTag, email, CurrentSession.AvatarId ?? "planet");

                                AuthStateChanged?.Invoke(CurrentSession);

                                // The page only checks for a 2xx status; this JSON body just
                                // confirms success.
                                byte[] okBuf = Encoding.UTF8.GetBytes("{\"success\":true}");
                                response.ContentType = "application/json";
                                response.ContentLength64 = okBuf.Length;
                                await response.OutputStream.WriteAsync(okBuf, 0, okBuf.Length);
                                response.OutputStream.Close();

                                // The result is set after the reply is sent. The break ends the
                                // loop, and the finally block below stops the listener.
                                tcs.TrySetResult(AuthResult.Ok(CurrentSession));
                                break;
                            }
                            else
                            {
                                // Any other path or method gets 404, and the loop keeps listening.
                                response.StatusCode = 404;
                                response.OutputStream.Close();
                            }
                        }
                        catch
                        {
                            // Any exception ends the loop without setting a result, including the
                            // one thrown when the listener is stopped.
                            break;
                        }
                    }
                });

                try
                {
                    // Awaits the first outcome. The finally stops and closes the listener in every
                    // case, even after the timeout callback has already stopped it.
                    return await tcs.Task;
                }
                finally
                {
                    try
                    {
                        listener.Stop();
                        listener.Close();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                return AuthResult.Fail("Google sign-in error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the sign-in page served at / and /login. Its script loads supabase-js and builds
        /// a client from its own embedded address and key. The button starts Google OAuth with a
        /// redirect back to the same page. On load, an existing session is posted to /callback on
        /// the page's own origin: access token, refresh token, email, id, and a display name taken
        /// from gamer_tag metadata, then full_name, then the email's local part.
        /// </summary>
        private static string GetGoogleAuthPageHtml()
        {
            return @"<!DOCTYPE html>
<html lang=""en"">
<head>
    <meta charset=""utf-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <title>Planet Tweaks - Sign In with Google</title>
    <style>
        * { box-sizing: border-box; margin: 0; padding: 0; }
        body {
            background: #080B11;
            color: #F1F5F9;
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif;
            display: flex;
            align-items: center;
            justify-content: center;
            min-height: 100vh;
            padding: 20px;
        }
        .container {
            background: #10141E;
            border: 1px solid #1F283B;
            border-radius: 18px;
            padding: 40px 36px;
            width: 100%;
            max-width: 440px;
            text-align: center;
            box-shadow: 0 25px 50px -12px rgba(0, 0, 0, 0.7);
        }
        .logo-badge {
            display: inline-flex;
            align-items: center;
            gap: 8px;
            font-size: 28px;
            margin-bottom: 12px;
        }
        h1 {
            font-size: 24px;
            font-weight: 800;
            color: #FFFFFF;
            letter-spacing: -0.5px;
            margin-bottom: 8px;
        }
        p.subtitle {
            color: #94A3B8;
            font-size: 13px;
            line-height: 1.5;
            margin-bottom: 28px;
        }
        .google-btn {
            background: #FFFFFF;
            color: #0F172A;
            border: none;
            border-radius: 10px;
            padding: 13px 20px;
            font-size: 14.5px;
            font-weight: 700;
            width: 100%;
            cursor: pointer;
            display: flex;
            align-items: center;
            justify-content: center;
            gap: 12px;
            transition: all 0.2s ease;
            box-shadow: 0 4px 14px rgba(0,0,0,0.3);
        }
        .google-btn:hover {
            background: #F8FAFC;
            transform: translateY(-1px);
            box-shadow: 0 6px 20px rgba(0,0,0,0.4);
        }
        .status-box {
            margin-top: 24px;
            padding: 14px;
            border-radius: 10px;
            font-size: 13px;
            display: none;
        }
        .status-loading {
            background: #0A1624;
            border: 1px solid #1E3A5F;
            color: #38BDF8;
        }
        .status-success {
            background: #062016;
            border: 1px solid #059669;
            color: #10B981;
        }
        .status-error {
            background: #240E10;
            border: 1px solid #7F1D1D;
            color: #F87171;
        }
        .spinner {
            display: inline-block;
            width: 14px;
            height: 14px;
            border: 2px solid #38BDF8;
            border-top-color: transparent;
            border-radius: 50%;
            animation: spin 0.8s linear infinite;
            vertical-align: middle;
            margin-right: 8px;
        }
        @keyframes spin { to { transform: rotate(360deg); } }
        .footer-note {
            margin-top: 24px;
            font-size: 11px;
            color: #64748B;
        }
    </style>
    <script src=""https://cdn.jsdelivr.net/npm/@supabase/supabase-js@2""></script>
</head>
<body>
    <div class=""container"" id=""authCard"">
        <div class=""logo-badge"">🪐</div>
        <h1>PLANET TWEAKS</h1>
        <p class=""subtitle"">Sign in with your Google Account to automatically sync esports presets, GamerTag, and low-latency settings.</p>

        <button class=""google-btn"" id=""googleLoginBtn"" onclick=""triggerGoogleLogin()"">
            <svg width=""18"" height=""18"" viewBox=""0 0 18 18"">
                <path fill=""#4285F4"" d=""M17.64 9.2c0-.637-.057-1.251-.164-1.84H9v3.481h4.844c-.209 1.125-.843 2.078-1.796 2.717v2.258h2.908c1.702-1.567 2.684-3.874 2.684-6.616z""/>
                <path fill=""#34A853"" d=""M9 18c2.43 0 4.467-.806 5.956-2.184l-2.908-2.258c-.806.54-1.837.86-3.048.86-2.344 0-4.328-1.584-5.036-3.711H.957v2.332C2.438 15.983 5.482 18 9 18z""/>
                <path fill=""#FBBC05"" d=""M3.964 10.707c-.18-.54-.282-1.117-.282-1.707s.102-1.167.282-1.707V4.961H.957C.347 6.173 0 7.548 0 9s.347 2.827.957 4.039l3.007-2.332z""/>
                <path fill=""#EA4335"" d=""M9 3.58c1.321 0 2.508.454 3.44 1.345l2.582-2.58C13.463.891 11.426 0 9 0 5.482 0 2.438 2.017.957 4.961L3.964 7.293C4.672 5.166 6.656 3.58 9 3.58z""/>
            </svg>
            Continue with Google
        </button>

        <div id=""statusBox"" class=""status-box""></div>
        <div class=""footer-note"">Planet Tweaks Cloud Authentication · Powered by Supabase</div>
    </div>

    <script>
        const supabase = window.supabase.createClient('https://cloud-backend.example', 'YOUR_SUPABASE_ANON_KEY');
        const btn = document.getElementById('googleLoginBtn');
        const statusBox = document.getElementById('statusBox');

        async function completeLogin(payload) {
            statusBox.style.display = 'block';
            statusBox.className = 'status-box status-loading';
            statusBox.innerHTML = '<span class=""spinner""></span> Syncing profile with Planet Tweaks...';

            const response = await fetch('/callback', {
                method: 'POST',
                headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify(payload)
            });

            if (response.ok) {
                statusBox.className = 'status-box status-success';
                statusBox.innerHTML = '<strong>✓ Welcome, ' + (payload.displayName || payload.email) + '!</strong><br>Logged in successfully. You can close this tab and return to Planet Tweaks.';
                document.getElementById('authCard').innerHTML = `
                    <div style=""font-size: 44px; margin-bottom: 12px;"">✅</div>
                    <h1 style=""color: #10B981;"">Authentication Successful</h1>
                    <p class=""subtitle"" style=""margin-top: 8px;"">Welcome, <strong>${payload.displayName || payload.email}</strong>!<br>Your cloud session is now active in Planet Tweaks.<br><br><strong>You can close this tab now.</strong></p>
                `;
            } else {
                throw new Error('Callback failed to synchronize session.');
            }
        }

        window.triggerGoogleLogin = async function() {
            btn.style.display = 'none';
            statusBox.style.display = 'block';
            statusBox.className = 'status-box status-loading';
            statusBox.innerHTML = '<span class=""spinner""></span> Connecting with Google via Supabase...';

            try {
                const { data, error } = await supabase.auth.signInWithOAuth({
                    provider: 'google',
                    options: { redirectTo: window.location.href }
                });
                if (error) throw error;
            } catch (err) {
                console.error(err);
                btn.style.display = 'flex';
                statusBox.className = 'status-box status-error';
                statusBox.innerHTML = '⚠️ ' + (err.message || 'Google authentication failed. Please try again.');
            }
        };

        // Check if returning from OAuth redirect
        window.addEventListener('load', async () => {
            try {
                const { data: { session }, error } = await supabase.auth.getSession();
                if (session && session.user) {
                    const user = session.user;
                    await completeLogin({
                        idToken: session.access_token,
                        refreshToken: session.refresh_token,
                        email: user.email || '',
                        displayName: user.user_metadata?.gamer_tag || user.user_metadata?.full_name || (user.email ? user.email.split('@')[0] : 'PlanetGamer'),
                        localId: user.id || '',
                        photoUrl: user.user_metadata?.avatar_id || 'planet'
                    });
                }
            } catch (e) {
                console.log('No active OAuth session on load:', e);
            }
        });
    </script>
</body>
</html>";
        }

        /// <summary>
        /// Writes gamer_tag and avatar_id into the signed-in user's metadata with an authenticated
        /// PUT, then asks the cloud profile service to sync the same values. That sync runs
        /// whenever a reply arrives, even with an error status, while a thrown exception skips it
        /// and returns false. Returns whether the PUT got a 2xx reply.
        /// </summary>
        public async Task<bool> UpdateCloudProfileAsync(string accessToken, string gamerTag, string avatarId)
        {
            try
            {
                string endpoint = $"{BackendUrl.TrimEnd('/')}/auth/v1/user";
                
                var payload = new
                {
                    data = new
                    {
                        gamer_tag = gamerTag,
                        avatar_id = avatarId
                    }
                };

                using var req = new HttpRequestMessage(new HttpMethod("PUT"), endpoint);
                req.Headers.Add("apikey", SupabaseAnonKey);
                // The access token in the Authorization header names the account whose metadata
                // the endpoint changes.
                req.Headers.Add("Authorization", "Bearer " + accessToken);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                var response = await httpClient.SendAsync(req);
                // The session email is read after the await, so it reflects whatever session is
                // current when the reply arrives.
                SupabaseCloudService.Instance.SyncGamerProfileAsync(gamerTag, CurrentSession?.Email ?? string.Empty, avatarId);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards the same arguments unchanged to UpdateCloudProfileAsync and returns its task.
        /// </summary>
        public Task<bool> UpdateFirebaseProfileAsync(string idToken, string gamerTag, string avatarId)
        {
            return UpdateCloudProfileAsync(idToken, gamerTag, avatarId);
        }

        /// <summary>
        /// Turns an auth error body into a message for the user. The text comes from msg, then
        /// message, then error_description. The code comes from error_code, or else from code.
        /// Known codes and phrases map to fixed messages, but the phrase matches are only tried
        /// when some code is present.
        /// </summary>
        private static string FormatSupabaseError(string responseJson)
        {
            try
            {
                using var doc = JsonDocument.Parse(responseJson);
                var root = doc.RootElement;
                
                string? msg = root.TryGetProperty("msg", out var msgElem) ? msgElem.GetString() : null;
                if (string.IsNullOrWhiteSpace(msg) && root.TryGetProperty("message", out var messageElem))
                {
                    msg = messageElem.GetString();
                }
                if (string.IsNullOrWhiteSpace(msg) && root.TryGetProperty("error_description", out var descElem))
                {
                    msg = descElem.GetString();
                }

                string? code = root.TryGetProperty("error_code", out var errElem) ? errElem.GetString() : null;
                if (string.IsNullOrWhiteSpace(code) && root.TryGetProperty("code", out var codeElem))
                {
                    // code is read with ToString because it may be a number; ToString gives a
                    // number's raw text, so code 400 becomes "400".
                    code = codeElem.ToString();
                }

                // Map to human friendly errors
                if (!string.IsNullOrWhiteSpace(code))
                {
                    // Example: {"code":400,"msg":"Invalid login credentials"} has code "400",
                    // which matches no name, but the msg match gives "Incorrect email or
                    // password." With no code at all, the same msg would be returned unchanged.
                    if (code.Contains("invalid_grant", StringComparison.OrdinalIgnoreCase) || (msg != null && msg.Contains("invalid login credentials", StringComparison.OrdinalIgnoreCase)))
                        return "Incorrect email or password.";
                    if (code.Contains("weak_password", StringComparison.OrdinalIgnoreCase) || (msg != null && msg.Contains("at least 6 characters", StringComparison.OrdinalIgnoreCase)))
                        return "Password must be at least 6 characters long.";
                    if (code.Contains("user_already_exists", StringComparison.OrdinalIgnoreCase) || (msg != null && msg.Contains("already registered", StringComparison.OrdinalIgnoreCase)))
                        return "An account with this email already exists.";
                    if (code.Contains("over_email_send_rate_limit", StringComparison.OrdinalIgnoreCase))
                        return "Email rate limit exceeded. Please wait a minute before trying again.";
                }

                // Unmapped errors pass the server's own text through.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    return msg;
                }
            }
            catch { }
            
            // Reached for bodies that are not JSON or carry no message text, and when a non-string
            // error_code makes GetString throw into the catch.
            return "Authentication request failed. Please check your credentials and internet connection.";
        }
    }
}
