/*
 * Keeps one shared snap-tap setting object, loaded from a JSON file in the local application data
 * folder, and copies its flags into static fields on FastInputService. Each setter changes Config,
 * syncs those flags, then saves the file. Initialize reads the file again before syncing. Load and
 * Save swallow every exception, so a missing or unreadable file leaves the current Config in
 * place, which is the defaults on first use.
 */
using System;
using System.IO;
using System.Text.Json;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services
{
    public sealed class SnapTapService
    {
        /// <summary>
        /// Lazy runs the constructor, and so Load, only once, on first access to Instance.
        /// </summary>
        private static readonly Lazy<SnapTapService> _lazy = new(() => new SnapTapService());
        public static SnapTapService Instance => _lazy.Value;

        private static readonly string ConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PlanetTweaks", "snap_tap.json");

        public SnapTapConfig Config { get; private set; } = new();

        private SnapTapService()
        {
            Load();
        }

        public void Initialize()
        {
            Load();
            SyncToHookEngine();
        }

        public void SetEnabled(bool enabled)
        {
            Config.IsEnabled = enabled;
            SyncToHookEngine();
            Save();
        }

        public void SetForwardBack(bool enabled)
        {
            Config.EnableForwardBack = enabled;
            SyncToHookEngine();
            Save();
        }

        private void SyncToHookEngine()
        {
            if (!Config.IsEnabled)
            {
                // When disabled, the forward/back flag is still copied, and ResetSnapTapState runs
                // after the main flag is cleared.
                FastInputService.IsSnapTapEnabled = false;
                FastInputService.IsSnapTapForwardBackEnabled = Config.EnableForwardBack;
                FastInputService.ResetSnapTapState();
            }
            else
            {
                // When enabled, the forward/back flag is set before IsSnapTapEnabled turns on.
                FastInputService.IsSnapTapForwardBackEnabled = Config.EnableForwardBack;
                FastInputService.IsSnapTapEnabled = true;
            }

            // MacroExecutionService instanziieren und EnsureHookState aufrufen
            MacroExecutionService.Instance.EnsureHookStatePublic();
        }

        public void Load()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    var json = File.ReadAllText(ConfigPath);
                    var loaded = JsonSerializer.Deserialize<SnapTapConfig>(json);
                    // A file that holds the JSON literal null deserializes to null, so the
                    // existing Config is kept.
                    if (loaded != null) Config = loaded;
                }
            }
            catch { }
        }

        public void Save()
        {
            try
            {
                var dir = Path.GetDirectoryName(ConfigPath);
                // Creates the PlanetTweaks folder on the first save.
                if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                var json = JsonSerializer.Serialize(Config, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(ConfigPath, json);
            }
            catch { }
        }
    }
}
