/*
 * Keeps one shared crosshair configuration and preset list, and saves both as JSON under the local
 * application data folder. It also drives a WPF overlay window that draws the crosshair. The
 * single instance loads config and presets when first accessed and listens for F10 key-downs to
 * toggle the overlay. Show, Toggle, Update and the F10 handler do nothing while IsEnabled is
 * false, and window work runs through the application dispatcher. Config is saved either at once
 * through SaveConfigNow or through SaveConfig, which waits 350 ms and writes only the latest call
 * of a burst; both writes share one lock.
 */
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Windows;
using planet_tweaks.Domain;

namespace planet_tweaks.Services
{
    public sealed class CrosshairService
    {
        /// <summary>
        /// Lazy creates the instance on first access to Instance and is thread-safe by default, so
        /// the constructor's file reads and event subscription happen once.
        /// </summary>
        private static readonly Lazy<CrosshairService> _lazy = new(() => new CrosshairService());
        public static CrosshairService Instance => _lazy.Value;

        /// <summary>
        /// Both files sit in a PlanetTweaks folder that the save methods create on demand; the load
        /// methods only read them when they exist.
        /// </summary>
        private static readonly string ConfigPath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "PlanetTweaks", "crosshair_config.json");

        private static readonly string PresetsPath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "PlanetTweaks", "crosshair_presets.json");

        /// <summary>
        /// This flag gates Show, Toggle, Update and the F10 handler. Enable only sets it and does
        /// not show the overlay.
        /// </summary>
        public bool IsEnabled { get; set; } = false;
        public void Enable() => IsEnabled = true;

        /// <summary>
        /// LoadConfig and ApplyPreset replace this object as a whole, while Show, Hide and
        /// FullyDisable change its IsVisible in place.
        /// </summary>
        public CrosshairConfig Config { get; private set; } = new CrosshairConfig();
        public List<CrosshairPreset> Presets { get; } = new List<CrosshairPreset>();

        /// <summary>
        /// The window is created on the first Show and reused after that. FullyDisable closes it
        /// and clears the field, so the next Show builds a new window.
        /// </summary>
        private planet_tweaks.Infrastructure.CrosshairOverlayWindow? _overlayWindow;
        /// <summary>
        /// This token source belongs to the pending debounced save; each SaveConfig call cancels it
        /// and replaces it under _saveLock.
        /// </summary>
        private CancellationTokenSource? _saveDebounceCts;
        private readonly object _saveLock = new();

        private CrosshairService()
        {
            LoadConfig();
            LoadPresets();
            // The class never unsubscribes. After FullyDisable the handler stays attached but
            // returns early because IsEnabled is false.
            planet_tweaks.Infrastructure.FastInputService.KeyInputEvent += OnKeyInput;
        }

        private void OnKeyInput(string keyName, bool isDown)
        {
            if (!IsEnabled) return;
            // Only a key-down of F10 counts, compared ignoring case, so one press toggles once and
            // not again on release.
            if (isDown && keyName.Equals("F10", StringComparison.OrdinalIgnoreCase))
            {
                // InvokeAsync queues Toggle on the UI dispatcher without blocking the input
                // callback; with no current Application, nothing is queued.
                System.Windows.Application.Current?.Dispatcher.InvokeAsync(() => Toggle());
            }
        }

        public void LoadConfig()
        {
            try
            {
                if (System.IO.File.Exists(ConfigPath))
                {
                    var json = System.IO.File.ReadAllText(ConfigPath);
                    var loaded = JsonSerializer.Deserialize<CrosshairConfig>(json);
                    // A null result, a missing file or a parse error leaves the current Config,
                    // which on first load is the default instance.
                    if (loaded != null)
                    {
                        Config = loaded;
                    }
                }
            }
            catch { }
        }

        public void LoadPresets()
        {
            try
            {
                // The list is cleared first so that a repeated call replaces its entries instead
                // of appending to them.
                Presets.Clear();
                if (System.IO.File.Exists(PresetsPath))
                {
                    var json = System.IO.File.ReadAllText(PresetsPath);
                    var loaded = JsonSerializer.Deserialize<List<CrosshairPreset>>(json);
                    // A non-empty list is used as stored, and no defaults are added.
                    if (loaded != null && loaded.Count > 0)
                    {
                        Presets.AddRange(loaded);
                        return;
                    }
                }
            }
            catch
            {
                // A file that cannot be read or parsed now is kept for the user's presets; the
                // defaults stand in without overwriting it.
                SeedDefaultPresets();
                return;
            }

            // Reached when the file is absent or holds an empty list, which rewrites it with the
            // default set.
            SeedDefaultPresets();
            SavePresets();
        }

        private void SeedDefaultPresets()
        {
            // Clearing here drops any partly loaded entries, so the list ends up holding exactly
            // the six defaults.
            Presets.Clear();
            // Each preset's Name matches its Config.Name. SaveCurrentAsPreset finds presets by
            // Name, so saving under one of these names overwrites that preset.
            Presets.Add(new CrosshairPreset
            {
                Name = "Peterbot Micro Dot",
                Config = new CrosshairConfig
                {
                    Name = "Peterbot Micro Dot",
                    Style = "Dot",
                    ColorHex = "#00F0FF",
                    DotSize = 3.0,
                    ShowDot = true,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 1.0
                }
            });

            Presets.Add(new CrosshairPreset
            {
                Name = "Mongraal Classic Cross",
                Config = new CrosshairConfig
                {
                    Name = "Mongraal Classic Cross",
                    Style = "Cross",
                    ColorHex = "#00FF66",
                    Size = 10.0,
                    Thickness = 2.0,
                    Gap = 4.0,
                    ShowDot = false,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 1.0
                }
            });

            Presets.Add(new CrosshairPreset
            {
                Name = "TenZ Cyan Precision",
                Config = new CrosshairConfig
                {
                    Name = "TenZ Cyan Precision",
                    Style = "Cross",
                    ColorHex = "#00FFFF",
                    Size = 7.0,
                    Thickness = 2.0,
                    Gap = 3.0,
                    ShowDot = true,
                    DotSize = 2.0,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 1.0
                }
            });

            Presets.Add(new CrosshairPreset
            {
                Name = "Clix Shotgun Circle",
                Config = new CrosshairConfig
                {
                    Name = "Clix Shotgun Circle",
                    Style = "CircleDot",
                    ColorHex = "#FF1E27",
                    Size = 13.0,
                    Thickness = 2.0,
                    Gap = 0.0,
                    ShowDot = true,
                    DotSize = 2.5,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 0.95
                }
            });

            Presets.Add(new CrosshairPreset
            {
                Name = "ScreaM One-Tap T-Shape",
                Config = new CrosshairConfig
                {
                    Name = "ScreaM One-Tap T-Shape",
                    Style = "TShape",
                    ColorHex = "#FFE600",
                    Size = 8.0,
                    Thickness = 2.0,
                    Gap = 3.0,
                    ShowDot = false,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 1.0
                }
            });

            Presets.Add(new CrosshairPreset
            {
                Name = "Void Diamond Reticle",
                Config = new CrosshairConfig
                {
                    Name = "Void Diamond Reticle",
                    Style = "Diamond",
                    ColorHex = "#FF007F",
                    Size = 9.0,
                    Thickness = 2.0,
                    Gap = 2.0,
                    ShowDot = true,
                    DotSize = 2.0,
                    ShowOutline = true,
                    OutlineColorHex = "#000000",
                    OutlineThickness = 1.5,
                    Opacity = 1.0
                }
            });
        }

        public void SavePresets()
        {
            try
            {
                var dir = System.IO.Path.GetDirectoryName(PresetsPath);
                if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
                // The whole list is serialized each time, so the file mirrors Presets in order.
                // Write errors are swallowed, and the list in memory stays as it is.
                var json = JsonSerializer.Serialize(Presets, new JsonSerializerOptions { WriteIndented = true });
                System.IO.File.WriteAllText(PresetsPath, json);
            }
            catch { }
        }

        public CrosshairPreset SaveCurrentAsPreset(string name)
        {
            // Blank or whitespace names become "My Reticle", and other names are trimmed, so "
            // Dot " is stored as "Dot".
            var cleanName = string.IsNullOrWhiteSpace(name) ? "My Reticle" : name.Trim();
            var newPreset = new CrosshairPreset
            {
                Name = cleanName,
                Config = Config.Clone()
            };
            newPreset.Config.Name = cleanName;

            // Names are matched ignoring case. Saving "dot" when "Dot" exists overwrites that
            // preset's Config in place: it keeps its Id, list position and Name "Dot", while its
            // Config.Name becomes "dot".
            var existing = Presets.FirstOrDefault(p => p.Name.Equals(cleanName, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.Config = Config.Clone();
                existing.Config.Name = cleanName;
            }
            else
            {
                // New presets go to the front of the list.
                Presets.Insert(0, newPreset);
            }

            SavePresets();
            // The returned object is the list entry only on the insert path; when an existing
            // preset was overwritten, it is a separate object.
            return newPreset;
        }

        public bool DeletePreset(string presetId)
        {
            // Presets are matched by exact Id, not by name. With no match the method returns false
            // and the file is not written.
            var match = Presets.FirstOrDefault(p => p.Id == presetId);
            if (match != null)
            {
                Presets.Remove(match);
                SavePresets();
                return true;
            }
            return false;
        }

        public void ApplyPreset(CrosshairPreset preset)
        {
            if (preset?.Config == null) return;
            // The current visibility survives the swap, so applying a preset neither shows nor
            // hides the overlay.
            bool wasVisible = Config.IsVisible;
            Config = preset.Config.Clone();
            Config.IsVisible = wasVisible;
            // The config is saved at once. Update then re-renders a visible overlay and, when
            // enabled, also schedules a debounced save of the same Config.
            SaveConfigNow();
            Update();
        }

        public void SaveConfig()
        {
            CancellationToken token;
            lock (_saveLock)
            {
                // Cancelling the previous source ends its pending delay with a
                // TaskCanceledException, which that task catches, so only the newest call writes.
                // For example, calls at 0, 100 and 200 ms produce a single write at about 550 ms.
                _saveDebounceCts?.Cancel();
                _saveDebounceCts = new CancellationTokenSource();
                token = _saveDebounceCts.Token;

                // Passing the token to Task.Run also skips the task entirely if it is cancelled
                // before it starts. The lock here only covers swapping the source; the write takes
                // the lock again inside SaveConfigNow.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await System.Threading.Tasks.Task.Delay(350, token);
                        // The token is checked again after the delay to catch a cancel that lands
                        // just as the delay completes.
                        if (token.IsCancellationRequested) return;
                        SaveConfigNow();
                    }
                    catch { }
                }, token);
            }
        }

        public void SaveConfigNow()
        {
            // One write at a time: the debounced save runs on a pool thread beside the UI thread's saves.
            lock (_saveLock)
            {
                try
                {
                    var dir = System.IO.Path.GetDirectoryName(ConfigPath);
                    if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
                    // The whole Config is written, IsVisible included, so the last shown or hidden
                    // state comes back on the next LoadConfig.
                    var json = JsonSerializer.Serialize(Config, new JsonSerializerOptions { WriteIndented = true });
                    System.IO.File.WriteAllText(ConfigPath, json);
                }
                catch { }
            }
        }

        public void Show()
        {
            if (!IsEnabled) return;

            // Invoke blocks the caller until the delegate finishes on the UI thread. Without a
            // current Application nothing runs, and IsVisible does not change.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                // The flag is checked again on the UI thread in case it was cleared between the
                // first check and the delegate running.
                if (!IsEnabled) return;

                if (_overlayWindow == null)
                {
                    _overlayWindow = new planet_tweaks.Infrastructure.CrosshairOverlayWindow();
                }

                _overlayWindow.RenderCrosshair(Config);
                _overlayWindow.Show();
                _overlayWindow.EnsureTopmost();

                // IsVisible is set and saved only after the window has been shown and raised.
                Config.IsVisible = true;
                SaveConfigNow();
            });
        }

        public void Hide()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                // Hide has no IsEnabled check, so it records IsVisible false and saves even while
                // disabled. With no window yet, only the flag changes.
                _overlayWindow?.Hide();
                Config.IsVisible = false;
                SaveConfigNow();
            });
        }

        public void Toggle()
        {
            if (!IsEnabled) return;

            // The overlay is hidden only when Config, the window field and the window's own state
            // all agree it is shown. For example, right after start a loaded config with IsVisible
            // true but no window yet leads to Show.
            if (Config.IsVisible && _overlayWindow != null && _overlayWindow.IsVisible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void Update()
        {
            if (!IsEnabled) return;

            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (!IsEnabled) return;

                // Only a visible window is re-rendered. The save is debounced, so a burst of
                // Update calls writes once.
                if (_overlayWindow != null && _overlayWindow.IsVisible)
                {
                    _overlayWindow.RenderCrosshair(Config);
                    _overlayWindow.EnsureTopmost();
                }
                SaveConfig();
            });
        }

        public void FullyDisable()
        {
            // The flag is cleared before the dispatcher call, so Show, Update and the F10 handler
            // stop acting at once.
            IsEnabled = false;
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_overlayWindow != null)
                {
                    // Close errors are swallowed and the reference is dropped either way, so the
                    // next Show after Enable builds a new window.
                    try { _overlayWindow.ClearAndClose(); } catch { }
                    _overlayWindow = null;
                }
                Config.IsVisible = false;
                SaveConfigNow();

                // Force a full compacting collection to free the overlay's memory
                System.GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
            });
        }
    }
}
