/*
 * Holds the application's user settings as one JSON-serialized object with a process-wide
 * instance, plus a second JSON file that mirrors the workspace layout and panic-key fields.
 * Instance loads lazily through LoadSync. LoadSync and LoadAsync read app_settings.json and fall
 * back to defaults when the file is missing or unreadable. Both always run
 * NormalizeLoadedSettings, which fills blank strings, takes the gamer tag from a session file and
 * merges layout values from the mirror where the settings still hold defaults. Save and SaveAsync
 * make the saving object the instance and write both files, while ResolveApiKey picks an API key
 * from the settings, the environment or a fallback property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace planet_tweaks.Services;

public sealed class AppSettings
{
    /// <summary>
    /// Backing field for Instance; LoadSync, LoadAsync, Save, SaveAsync and the Instance setter all
    /// overwrite it.
    /// </summary>
    private static AppSettings? _instance;

    // Toggles
    public bool EnableHardwareMonitoring { get; set; } = true;
    public bool EnableGameBooster { get; set; } = true;
    public bool EnableMacroEngine { get; set; } = true;
    public bool EnableCrosshairOverlay { get; set; } = false;
    public bool EnableUptBanner { get; set; } = true;
    public bool EnableAiAssistant { get; set; } = true;
    public bool ShowWelcomeOnStartup { get; set; } = true;
    public bool RunOnStartup { get; set; } = true;
    public bool LowRamMode { get; set; } = false;

    // Tester settings
    public bool EnableCpsTester { get; set; } = true;
    public bool EnableMouseHzTester { get; set; } = true;

    // Smart Scheduling
    public DateTime? LastUptimeNotificationDate { get; set; }
    public DateTime? LastTempNotificationDate { get; set; }

    // Settings
    public bool AutoSaveScreenshots { get; set; } = true;
    public bool EnableWindowsNotifications { get; set; } = true;
    public string AppIconChoice { get; set; } = "Classic";
    public bool EnableVoiceAssistant { get; set; } = false;
    /// <summary>
    /// Highest-priority key source for ResolveApiKey; NormalizeLoadedSettings turns a blank value
    /// into an empty string.
    /// </summary>
    public string GeminiApiKey { get; set; } = string.Empty;
    /// <summary>
    /// ResolveApiKey treats this initial literal as unset, so the fallback only takes effect once
    /// it holds some other value of at least 15 characters.
    /// </summary>
    public string MasterFallbackApiKey { get; set; } = "PASTE_YOUR_GEMINI_API_KEY_HERE";

    /// <summary>
    /// Returns the first trimmed candidate of at least 15 characters, in the order user setting,
    /// GEMINI_API_KEY environment variable, then fallback property, and otherwise an empty string.
    /// For example, a GeminiApiKey of "  abc  " trims to length 3, fails the check, and the
    /// environment variable is tried next.
    /// </summary>
    public static string ResolveApiKey(AppSettings settings)
    {
        // 1. User setting
        if (!string.IsNullOrWhiteSpace(settings.GeminiApiKey) && settings.GeminiApiKey.Trim().Length >= 15)
        {
            return settings.GeminiApiKey.Trim();
        }

        // 2. Environment variable
        var env = Environment.GetEnvironmentVariable("GEMINI_API_KEY");
        if (!string.IsNullOrWhiteSpace(env) && env.Trim().Length >= 15)
        {
            return env.Trim();
        }

        // 3. Hardcoded Master Fallback
        if (!string.IsNullOrWhiteSpace(settings.MasterFallbackApiKey) && 
            settings.MasterFallbackApiKey != "PASTE_YOUR_GEMINI_API_KEY_HERE" && 
            settings.MasterFallbackApiKey.Trim().Length >= 15)
        {
            return settings.MasterFallbackApiKey.Trim();
        }

        return string.Empty;
    }
    /// <summary>
    /// NormalizeLoadedSettings resets a blank model, cloud endpoint or execution mode to the same
    /// defaults as these initializers.
    /// </summary>
    public string GeminiModel { get; set; } = "gemini-2.5-flash";
    public string CloudAiEndpoint { get; set; } = "https://ai-endpoint.example/api/ai";
    public string OllamaEndpoint { get; set; } = "http://localhost:11434";
    public string OllamaModel { get; set; } = "llama3.2";
    public bool PreferOllamaLocalAi { get; set; } = true;
    public string AiExecutionMode { get; set; } = "Ask";
    public string NovaEngineMode { get; set; } = "Local";
    public string NovaModelTier { get; set; } = "Planet Nova Flash Ultra Turbo";
    public string AiReasoningSpeed { get; set; } = "Deep Thinking";

    public static readonly List<string> AvailableNovaTiers = new()
    {
        "Planet Nova Ultra Flash",
        "Planet Nova Deep Thinking Balanced",
        "Planet Nova Deep Thinking Ultra",
        "Planet Nova Turbo Blitz"
    };

    public static readonly List<string> AvailableReasoningSpeeds = new()
    {
        "⚡ Turbo Blitz (Fast)",
        "⚖\uFE0F Balanced Pro (Medium)",
        "🧠 Deep Thinking Ultra (Deep)"
    };
    /// <summary>
    /// The default PlanetGamer counts as unset: normalization replaces it, or a blank tag, with the
    /// tag from the session file when that file has one.
    /// </summary>
    public string CustomGamerTag { get; set; } = "PlanetGamer";

    /// <summary>
    /// Reads GamerTag from user_session.json in the same PlanetTweaks folder and returns it
    /// trimmed. It returns null when the file is missing, the tag is blank or equals PlanetGamer in
    /// any casing, or any read or parse error occurs, including a GamerTag that is not a string.
    /// </summary>
    private static string? TryReadSessionGamerTag()
    {
        try
        {
            var sessionPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "user_session.json");
            if (File.Exists(sessionPath))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(sessionPath));
                if (doc.RootElement.TryGetProperty("GamerTag", out var prop))
                {
                    var val = prop.GetString();
                    if (!string.IsNullOrWhiteSpace(val) && !val.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
                    {
                        return val.Trim();
                    }
                }
            }
        }
        catch {}
        return null;
    }

    /// <summary>
    /// Runs on every load, including the fresh-default path, so a missing settings file still picks
    /// up the session gamer tag and the layout mirror.
    /// </summary>
    private static void NormalizeLoadedSettings(AppSettings loaded)
    {
        if (string.IsNullOrWhiteSpace(loaded.GeminiApiKey)) loaded.GeminiApiKey = string.Empty;
        if (string.IsNullOrWhiteSpace(loaded.GeminiModel)) loaded.GeminiModel = "gemini-2.5-flash";
        if (string.IsNullOrWhiteSpace(loaded.CloudAiEndpoint)) loaded.CloudAiEndpoint = "https://ai-endpoint.example/api/ai";
        if (string.IsNullOrWhiteSpace(loaded.AiExecutionMode)) loaded.AiExecutionMode = "Ask";

        if (string.IsNullOrWhiteSpace(loaded.CustomGamerTag) || loaded.CustomGamerTag.Equals("PlanetGamer", StringComparison.OrdinalIgnoreCase))
        {
            var sessionTag = TryReadSessionGamerTag();
            loaded.CustomGamerTag = !string.IsNullOrWhiteSpace(sessionTag) ? sessionTag : "PlanetGamer";
        }

        if (string.IsNullOrWhiteSpace(loaded.SelectedThemeId)) loaded.SelectedThemeId = "mocha";

        // Most mirror values apply only where the loaded settings still hold an empty list, an
        // empty string, the mocha theme or the None panic key, so values saved in
        // app_settings.json win. SidebarPosition is the exception: the mirror overrides it
        // whenever non-blank. Any error here silently abandons the remaining merges.
        try
        {
            if (File.Exists(WorkspaceLayoutPath))
            {
                var layoutJson = File.ReadAllText(WorkspaceLayoutPath);
                var backup = System.Text.Json.JsonSerializer.Deserialize<WorkspaceLayoutBackup>(layoutJson);
                if (backup != null)
                {
                    if (!string.IsNullOrWhiteSpace(backup.SidebarPosition)) loaded.SidebarPosition = backup.SidebarPosition;
                    // Lists and the dictionary are copied into new instances rather than shared
                    // with the deserialized backup object.
                    if (loaded.DeletedSidebarTabs.Count == 0 && backup.DeletedSidebarTabs?.Count > 0) loaded.DeletedSidebarTabs = new List<string>(backup.DeletedSidebarTabs);
                    if (loaded.DeletedTweaks.Count == 0 && backup.DeletedTweaks?.Count > 0) loaded.DeletedTweaks = new List<string>(backup.DeletedTweaks);
                    if (loaded.CustomTabOrder.Count == 0 && backup.CustomTabOrder?.Count > 0) loaded.CustomTabOrder = new List<string>(backup.CustomTabOrder);
                    if (loaded.TabCategoryAssignments.Count == 0 && backup.TabCategoryAssignments?.Count > 0) loaded.TabCategoryAssignments = new Dictionary<string, string>(backup.TabCategoryAssignments);
                    if (!string.IsNullOrWhiteSpace(backup.SelectedThemeId) && loaded.SelectedThemeId == "mocha") loaded.SelectedThemeId = backup.SelectedThemeId;
                    if (string.IsNullOrWhiteSpace(loaded.CustomAccentColor) && !string.IsNullOrWhiteSpace(backup.CustomAccentColor)) loaded.CustomAccentColor = backup.CustomAccentColor;
                    if (string.IsNullOrWhiteSpace(loaded.CustomBackgroundColor) && !string.IsNullOrWhiteSpace(backup.CustomBackgroundColor)) loaded.CustomBackgroundColor = backup.CustomBackgroundColor;
                    // The enable flag is copied together with the key, and only when the mirror
                    // has a real key while the settings still have None; for example, a mirror key
                    // of F12 with settings at None gives PanicKey F12 plus the mirror's
                    // EnablePanicKey.
                    if (!string.IsNullOrWhiteSpace(backup.PanicKey) && backup.PanicKey != "None" && loaded.PanicKey == "None")
                    {
                        loaded.PanicKey = backup.PanicKey;
                        loaded.EnablePanicKey = backup.EnablePanicKey;
                    }
                }
            }
        }
        catch {}
    }

    /// <summary>
    /// Shape of workspace_layout.json; its initializers match the AppSettings defaults, so a field
    /// missing from the JSON reads as the unset value, which the merge ignores except for
    /// SidebarPosition, where Left is copied over.
    /// </summary>
    private sealed class WorkspaceLayoutBackup
    {
        public string SidebarPosition { get; set; } = "Left";
        public List<string> DeletedSidebarTabs { get; set; } = new();
        public List<string> DeletedTweaks { get; set; } = new();
        public List<string> CustomTabOrder { get; set; } = new();
        public Dictionary<string, string> TabCategoryAssignments { get; set; } = new();
        public string SelectedThemeId { get; set; } = "mocha";
        public string CustomAccentColor { get; set; } = string.Empty;
        public string CustomBackgroundColor { get; set; } = string.Empty;
        public bool EnablePanicKey { get; set; } = false;
        public string PanicKey { get; set; } = "None";
    }

    /// <summary>
    /// Snapshot of the mirrored fields for saving; each null is replaced by its default and
    /// collections are copied, so the written layout contains no null fields.
    /// </summary>
    private AppSettings.WorkspaceLayoutBackup BuildLayoutBackup()
    {
        return new AppSettings.WorkspaceLayoutBackup
        {
            SidebarPosition = SidebarPosition ?? "Left",
            DeletedSidebarTabs = new List<string>(DeletedSidebarTabs ?? new()),
            DeletedTweaks = new List<string>(DeletedTweaks ?? new()),
            CustomTabOrder = new List<string>(CustomTabOrder ?? new()),
            TabCategoryAssignments = new Dictionary<string, string>(TabCategoryAssignments ?? new()),
            SelectedThemeId = SelectedThemeId ?? "mocha",
            CustomAccentColor = CustomAccentColor ?? string.Empty,
            CustomBackgroundColor = CustomBackgroundColor ?? string.Empty,
            EnablePanicKey = this.EnablePanicKey,
            PanicKey = PanicKey ?? "None"
        };
    }
    public string CustomAiAgentName { get; set; } = "Planet Nova";
    public string CustomAiInstructions { get; set; } = string.Empty;
    public string CustomAiTone { get; set; } = "Esports Coach";
    public string CustomAiPersonaText { get; set; } = string.Empty;
    public string SavedChatHistoryJson { get; set; } = string.Empty;
    public string CustomAiAvatarEmoji { get; set; } = "🪐";

    // Start-up and servers
    public bool LaunchAsAdmin { get; set; } = true;
    public string AccountBackendUrl { get; set; } = "https://cloud-backend.example";
    public string UpdateServerUrl { get; set; } = "https://release-hub.example";

    // PC Performance
    public bool EnablePCoreBooster { get; set; } = true;
    public bool AutoConfineBackgroundApps { get; set; } = true;
    public bool AutoPurgeRamOnGameLaunch { get; set; } = true;
    public bool AutoLockTimerResolution { get; set; } = false;
    public List<string> UserExcludedProcesses { get; set; } = new();

    // Watchdog
    public bool EnableHourlyWatchdog { get; set; } = true;
    public int WatchdogMouseQueueTarget { get; set; }
    public bool AutoEnforce1To1Mouse { get; set; } = true;
    public int PCoreBoosterMode { get; set; } = 0;

    // Appearance
    public string SidebarPosition { get; set; } = "Left";
    public List<string> DeletedSidebarTabs { get; set; } = new();
    public List<string> DeletedTweaks { get; set; } = new();
    public List<string> CustomTabOrder { get; set; } = new();
    public string CustomAccentColor { get; set; } = string.Empty;
    public string CustomBackgroundColor { get; set; } = string.Empty;
    /// <summary>
    /// mocha is both the default and the unset marker: normalization sets a blank id to mocha and
    /// then lets the mirror's theme replace it.
    /// </summary>
    public string SelectedThemeId { get; set; } = "mocha";
    public double StudioDrawerHeight { get; set; } = 480;
    public Dictionary<string, string> TabCategoryAssignments { get; set; } = new();

    // Hotkeys
    public bool EnablePanicKey { get; set; } = false;
    /// <summary>
    /// None marks that no panic key is set; the layout merge replaces it only together with
    /// EnablePanicKey.
    /// </summary>
    public string PanicKey { get; set; } = "None";

    // Spec Spoofer
    public bool SpecSpoofEnabled { get; set; } = false;
    public string SpoofedCpuName { get; set; } = string.Empty;
    public string SpoofedGpuName { get; set; } = string.Empty;
    public string SpoofedManufacturer { get; set; } = string.Empty;
    public string SpoofedModel { get; set; } = string.Empty;
    public int OriginalCpuMhz { get; set; } = 0;
    public int SpoofedCpuMhz { get; set; } = 0;
    public bool AutoReapplySpecsOnStartup { get; set; } = false;
    public string OriginalCpuName { get; set; } = string.Empty;
    public string OriginalGpuName { get; set; } = string.Empty;
    public string OriginalManufacturer { get; set; } = string.Empty;
    public string OriginalModel { get; set; } = string.Empty;

    /// <summary>
    /// The first read loads from disk synchronously through LoadSync, which also assigns the field;
    /// later reads return the cached object until a load, a save or the setter replaces it.
    /// </summary>
    public static AppSettings Instance
    {
        get
        {
            _instance ??= LoadSync();
            return _instance;
        }
        set => _instance = value;
    }

    public static readonly List<string> AvailableModels = new()
    {
        "gemini-2.5-flash",
        "gemini-2.5-pro",
        "gemini-2.0-flash",
        "gemini-1.5-flash"
    };

    public static readonly List<string> AvailableOllamaModels = new()
    {
        "llama3.2",
        "llama3.2:3b",
        "qwen2.5-coder",
        "mistral",
        "deepseek-r1:8b"
    };

    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "app_settings.json");

    /// <summary>
    /// Mirror file that Save and SaveAsync write next to the settings file; it is read back only
    /// during normalization.
    /// </summary>
    private static readonly string WorkspaceLayoutPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "workspace_layout.json");

    /// <summary>
    /// A null result from deserializing the JSON literal null becomes a default object; any read or
    /// parse exception drops to the fresh-default path below.
    /// </summary>
    public static AppSettings LoadSync()
    {
        try
        {
            if (File.Exists(SettingsPath))
            {
                var json = File.ReadAllText(SettingsPath);
                var loaded = JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
                NormalizeLoadedSettings(loaded);
                _instance = loaded;
                return loaded;
            }
        }
        catch
        {
            // Fallback to default on corrupted file
        }

        var defaultSettings = new AppSettings();
        NormalizeLoadedSettings(defaultSettings);
        _instance = defaultSettings;
        return defaultSettings;
    }

    /// <summary>
    /// Same flow as LoadSync except that the file read is awaited; it also replaces the shared
    /// instance.
    /// </summary>
    public static async Task<AppSettings> LoadAsync()
    {
        try
        {
            if (File.Exists(SettingsPath))
            {
                var json = await File.ReadAllTextAsync(SettingsPath);
                var loaded = JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
                NormalizeLoadedSettings(loaded);
                _instance = loaded;
                return loaded;
            }
        }
        catch
        {
            // Fallback to default on corrupted file
        }

        var defaultSettings = new AppSettings();
        NormalizeLoadedSettings(defaultSettings);
        _instance = defaultSettings;
        return defaultSettings;
    }

    /// <summary>
    /// Both files are written in order inside one try, so a failure on the settings file leaves the
    /// layout mirror unwritten.
    /// </summary>
    public void Save()
    {
        try
        {
            // Keep singleton up to date so any service reading AppSettings.Instance reflects changes immediately.
            _instance = this;

            var dir = Path.GetDirectoryName(SettingsPath);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(SettingsPath, json);
            // The mirror is written after the main file and built from the same in-memory values,
            // so the two files agree when both writes succeed.
            var layoutJson = JsonSerializer.Serialize(BuildLayoutBackup(), new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(WorkspaceLayoutPath, layoutJson);
        }
        catch
        {
            // Gracefully fail on permission issue
        }
    }

    /// <summary>
    /// Async counterpart of Save, with the same write order and error handling.
    /// </summary>
    public async Task SaveAsync()
    {
        try
        {
            // Keep singleton up to date so any service reading AppSettings.Instance reflects changes immediately.
            _instance = this;

            var dir = Path.GetDirectoryName(SettingsPath);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(SettingsPath, json);
            var layoutJson = JsonSerializer.Serialize(BuildLayoutBackup(), new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(WorkspaceLayoutPath, layoutJson);
        }
        catch
        {
            // Gracefully fail
        }
    }
}
