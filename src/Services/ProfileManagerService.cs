/*
 * Builds, stores and applies profiles that bundle applied tweaks, theme, FilterKeys, timer-lock
 * and macro settings. A profile is captured from the live managers, written as indented JSON with
 * a .planetprofile extension, and read back from single files or from a per-user folder under
 * local application data. Applying a profile takes the tweak ids and titles it lists, resolves
 * them against the tweak manager, drops the ones the detected hardware rejects, and applies the
 * rest in order with progress reports. A restore point is attempted first, and FilterKeys and
 * timer locking follow only when the profile asks for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services
{
    /// <summary>
    /// Singleton service for managing Planet Profiles: capturing current system state,
    /// exporting/importing .planetprofile JSON files, and orchestrating safe profile applications.
    /// </summary>
    public sealed class ProfileManagerService
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode runs the private constructor at most
        /// once, on first use of Instance, even when several threads ask for it at the same time.
        /// </summary>
        private static readonly Lazy<ProfileManagerService> lazy =
            new Lazy<ProfileManagerService>(() => new ProfileManagerService());
        public static ProfileManagerService Instance => lazy.Value;

        /// <summary>
        /// Fixed at construction as LocalApplicationData/PlanetTweaks/profiles, and read by the
        /// save, list and delete methods.
        /// </summary>
        private readonly string profilesFolder;

        private ProfileManagerService()
        {
            profilesFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PlanetTweaks", "profiles");

            // A failure to create the folder is swallowed so that getting Instance never throws;
            // the save, list and delete methods check for the folder again before they use it.
            try
            {
                if (!Directory.Exists(profilesFolder))
                    Directory.CreateDirectory(profilesFolder);
            }
            catch { }
        }

        /// <summary>
        /// Captures current AppliedTweaks, Theme, FilterKeys, Auto-Lock, and Macros into a new PlanetProfile.
        /// </summary>
        public PlanetProfile CreateProfileFromCurrentSystem(
            string profileName, string description,
            TweakManager tweakManager, MacroManager macroManager,
            ThemeManager themeManager, AppSettings appSettings)
        {
            // Hardware is detected here so the profile records the RAM size and chassis it was
            // captured on, in SourceRamGb and SourceIsLaptop.
            var hw = HardwareProfile.Detect();
            // The author tag and avatar come from the current session, and each falls back to a
            // fixed value when the session field is null.
            var session = FirebaseAuthService.Instance.CurrentSession;

            // Every call gets a new random Id in "N" format (32 hex digits, no hyphens), so
            // capturing the same system twice gives two separate profiles; a blank name or
            // description is replaced by a preset string, and other text is trimmed.
            var profile = new PlanetProfile
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = string.IsNullOrWhiteSpace(profileName) ? "Esports Pro Preset" : profileName.Trim(),
                Description = string.IsNullOrWhiteSpace(description) ? "Custom competitive preset captured from live system." : description.Trim(),
                AuthorGamerTag = session.GamerTag ?? "PlanetGamer",
                AuthorAvatarId = session.AvatarId ?? "planet",
                CreatedAt = DateTime.UtcNow,
                AppVersion = "2.2.6",
                ThemeId = themeManager.CurrentTheme?.Id ?? "mocha",
                AutoLockTimerResolution = appSettings.AutoLockTimerResolution,
                LowRamMode = appSettings.LowRamMode,
                SourceRamGb = hw.TotalRamGb,
                SourceIsLaptop = hw.IsLaptop
            };

            // Capture exact live applied tweaks
            var (appliedIds, appliedTitles) = tweakManager.GetLiveAppliedTweakDetails();
            // Both ids and titles are stored so ApplyProfileAsync can match a tweak by either one,
            // case-insensitively, even if one of them changes later.
            profile.AppliedTweakIds = appliedIds;
            profile.AppliedTweakTitles = appliedTitles;

            // Capture FilterKeys configuration
            var (delay, repeat) = FilterKeysService.GetCurrentSettings();
            // ConfigureFilterKeys records whether FilterKeys is on right now; the delay and repeat
            // values are saved either way, but ApplyProfileAsync uses them only when this flag is
            // true.
            profile.ConfigureFilterKeys = FilterKeysService.IsFilterKeysActive();
            profile.FilterKeysDelayMs = delay;
            profile.FilterKeysRepeatMs = repeat;

            // Capture macros
            profile.Macros = macroManager.Macros.Select(m => new MacroDefinition
            {
                Id = m.Id,
                Name = m.Name,
                MacroType = m.MacroType,
                Description = m.Description,
                ActivationKey = m.ActivationKey,
                ActionKey = m.ActionKey,
                ResetKey = m.ResetKey,
                PlaceBuildKey = m.PlaceBuildKey,
                DelayMs = m.DelayMs,
                SecondaryDelayMs = m.SecondaryDelayMs,
                IsEnabled = m.IsEnabled
            }).ToList();

            // Each macro is copied field by field into a new MacroDefinition, so editing the
            // manager's macros afterwards leaves the profile's list unchanged.
            return profile;
        }

        /// <summary>
        /// Exports a PlanetProfile as a .planetprofile JSON file.
        /// </summary>
        public async Task SaveProfileToFileAsync(PlanetProfile profile, string filePath)
        {
            // A new JsonSerializerOptions is built on each call; WriteIndented gives a multi-line
            // file that is easy to read and edit by hand.
            var json = JsonSerializer.Serialize(profile, new JsonSerializerOptions { WriteIndented = true });
            // Replaces an existing file at the path, and any I/O error reaches the caller.
            await File.WriteAllTextAsync(filePath, json);
        }

        /// <summary>
        /// Loads a PlanetProfile from a .planetprofile JSON file.
        /// </summary>
        public async Task<PlanetProfile?> LoadProfileFromFileAsync(string filePath)
        {
            // A missing file gives null rather than an exception; unreadable files and malformed
            // JSON still throw, and JSON that is the literal null also gives null.
            if (!File.Exists(filePath)) return null;
            var json = await File.ReadAllTextAsync(filePath);
            // Deserializes with default options, so property names must match the PascalCase names
            // that SaveProfileToFileAsync writes.
            return JsonSerializer.Deserialize<PlanetProfile>(json);
        }

        /// <summary>
        /// Saves the profile to local profiles folder.
        /// </summary>
        public async Task SaveToLocalProfilesAsync(PlanetProfile profile)
        {
            // The folder is checked again here because the constructor may have failed to create
            // it silently.
            if (!Directory.Exists(profilesFolder))
                Directory.CreateDirectory(profilesFolder);

            // Two profile names that sanitize to the same string share one file, and the later
            // save overwrites the earlier one. An error while saving, such as a full disk, reaches
            // the caller.
            var safeName = string.Join("_", profile.Name.Split(Path.GetInvalidFileNameChars()));
            // Example: the name "Pro/Aim" is split at '/', which GetInvalidFileNameChars lists,
            // and joined back as "Pro_Aim", giving profiles/Pro_Aim.planetprofile.
            var path = Path.Combine(profilesFolder, safeName + ".planetprofile");
            await SaveProfileToFileAsync(profile, path);
        }

        /// <summary>
        /// Loads all local profiles.
        /// </summary>
        public async Task<List<PlanetProfile>> GetLocalProfilesAsync()
        {
            // Errors never reach the caller: a bad file is skipped, and a folder error returns
            // whatever was loaded before it, which may be an empty list.
            var list = new List<PlanetProfile>();
            try
            {
                if (!Directory.Exists(profilesFolder))
                    Directory.CreateDirectory(profilesFolder);

                // Only files with the .planetprofile extension are read; the list follows the
                // order Directory.GetFiles returns, with no sorting.
                var files = Directory.GetFiles(profilesFolder, "*.planetprofile");
                foreach (var file in files)
                {
                    try
                    {
                        // The per-file catch means one corrupt JSON file skips only that profile
                        // and the loop goes on to the next.
                        var profile = await LoadProfileFromFileAsync(file);
                        if (profile != null) list.Add(profile);
                    }
                    catch { }
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Returns a built-in list of professional hardware-tiered Planet Profiles.
        /// </summary>
        public static List<PlanetProfile> GetDefaultHardwareProfiles()
        {
            // A new list with new objects is built on every call, so callers may change the
            // presets freely, and CreatedAt is the time of the call.
            return new List<PlanetProfile>
            {
                new PlanetProfile
                {
                    // The presets set only AppliedTweakTitles, with no ids, so ApplyProfileAsync
                    // matches them by title alone, and a title with no matching tweak or
                    // definition is left out without a skip reason.
                    Id = "hw-profile-high-end",
                    Name = "High-End Rig (240FPS - 360FPS+)",
                    Description = "Tailored for RTX 3070/4070+ / Ryzen 7/9 / Intel i7/i9. Zero foreground CPU throttling, 0.5ms timer resolution, unconstrained GPU boost, Win32 priority separation 0x26.",
                    AuthorGamerTag = "Planet Tweaks",
                    AuthorAvatarId = "planet",
                    CreatedAt = DateTime.UtcNow,
                    AppVersion = "2.2.6",
                    ThemeId = "mocha",
                    AutoLockTimerResolution = true,
                    LowRamMode = false,
                    SourceRamGb = 32,
                    SourceIsLaptop = false,
                    AppliedTweakTitles = new List<string>
                    {
                        "Win32 Priority Separation",
                        "Disable Kernel Paging",
                        "Set High-Precision Timer Resolution (0.5ms)",
                        "Disable DWM Flush Latency",
                        "System Responsiveness Prioritization",
                        "MMCSS Clock Rate (10000)",
                        "Disable Power Throttling",
                        "GPU Hardware Scheduling (HAGS)"
                    }
                },
                new PlanetProfile
                {
                    Id = "hw-profile-mid-range",
                    Name = "Mid-Range Rig (144FPS - 240FPS)",
                    Description = "Balanced esports profile for RTX 2060/3060 / GTX 1660 / Ryzen 5 / i5. Eliminates micro-stutters, optimizes standby memory, stable clock pacing.",
                    AuthorGamerTag = "Planet Tweaks",
                    AuthorAvatarId = "gemini",
                    CreatedAt = DateTime.UtcNow,
                    AppVersion = "2.2.6",
                    ThemeId = "mocha",
                    AutoLockTimerResolution = true,
                    LowRamMode = false,
                    SourceRamGb = 16,
                    SourceIsLaptop = false,
                    AppliedTweakTitles = new List<string>
                    {
                        "Win32 Priority Separation",
                        "Disable DWM Flush Latency",
                        "System Responsiveness Prioritization",
                        "MMCSS Clock Rate (10000)",
                        "Disable Power Throttling",
                        "Menu Show Delay (0ms)"
                    }
                },
                new PlanetProfile
                {
                    Id = "hw-profile-laptop",
                    Name = "Laptop Optimizer (120FPS - 144FPS)",
                    Description = "Engineered specifically for gaming laptops. Mitigates thermal throttling spikes, unthrottles power state on AC power, preserves battery when unplugged.",
                    AuthorGamerTag = "Planet Tweaks",
                    AuthorAvatarId = "fire",
                    CreatedAt = DateTime.UtcNow,
                    AppVersion = "2.2.6",
                    ThemeId = "mocha",
                    AutoLockTimerResolution = true,
                    LowRamMode = false,
                    SourceRamGb = 16,
                    SourceIsLaptop = true,
                    AppliedTweakTitles = new List<string>
                    {
                        "Disable Power Throttling",
                        "Win32 Priority Separation",
                        "System Responsiveness Prioritization",
                        "Disable DWM Flush Latency",
                        "Menu Show Delay (0ms)"
                    }
                },
                new PlanetProfile
                {
                    Id = "hw-profile-potato",
                    Name = "Potato / Maximum FPS (Low-End PC)",
                    Description = "Maximum debloat and frame rate optimization for budget PCs or integrated graphics (8GB RAM). Disables visual bloat, strips background services.",
                    AuthorGamerTag = "Planet Tweaks",
                    AuthorAvatarId = "brodie",
                    CreatedAt = DateTime.UtcNow,
                    AppVersion = "2.2.6",
                    ThemeId = "mocha",
                    AutoLockTimerResolution = false,
                    LowRamMode = true,
                    SourceRamGb = 8,
                    SourceIsLaptop = false,
                    AppliedTweakTitles = new List<string>
                    {
                        "Win32 Priority Separation",
                        "System Responsiveness Prioritization",
                        "Disable DWM Flush Latency",
                        "Menu Show Delay (0ms)",
                        "Disable Crash Dump Creation"
                    }
                }
            };
        }

        /// <summary>
        /// Deletes a local profile file by its profile name or Id.
        /// </summary>
        public async Task DeleteLocalProfileAsync(string profileName)
        {
            // The argument may be a name or an Id; every matching file is deleted, not only the
            // first. All errors are swallowed, so the caller cannot tell whether anything was
            // deleted.
            try
            {
                if (!Directory.Exists(profilesFolder)) return;

                // The first pass uses the same name sanitizing as SaveToLocalProfilesAsync, so a
                // profile saved under this name is found directly.
                var safeName = string.Join("_", profileName.Split(Path.GetInvalidFileNameChars()));
                var path = Path.Combine(profilesFolder, safeName + ".planetprofile");
                if (File.Exists(path)) File.Delete(path);

                // Try direct filename match with extension
                var directPath = Path.Combine(profilesFolder, profileName + ".planetprofile");
                // The second pass tries the string exactly as given, for a file named without
                // sanitizing.
                if (File.Exists(directPath)) File.Delete(directPath);

                // Fallback: load all profiles to check name equality
                var files = Directory.GetFiles(profilesFolder, "*.planetprofile");
                // The last pass opens each remaining file and deletes those whose stored Name or
                // Id equals the argument, ignoring case; this finds files renamed on disk or saved
                // under another name.
                foreach (var file in files)
                {
                    try
                    {
                        var p = await LoadProfileFromFileAsync(file);
                        if (p != null &&
                            (string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(p.Id, profileName, StringComparison.OrdinalIgnoreCase)))
                        {
                            File.Delete(file);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// One-click Profile Application: Applies specific tweaks, FilterKeys, and Timer lock,
        /// skipping incompatible hardware tweaks.
        /// </summary>
        public async Task<ProfileApplyResult> ApplyProfileAsync(
            PlanetProfile profile,
            TweakManager tweakManager,
            SystemRestoreService restoreService,
            Action<ProfileApplyProgress>? progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            // These three values are declared outside the try block so the canceled and failed
            // results can still report the work done before the stop.
            var skippedReasons = new List<string>();
            int appliedCount = 0;
            bool restoreCreated = false;

            // Steps run in a fixed order: restore point, hardware detection, matching, filtering,
            // applying tweaks, FilterKeys, timer lock. Each step's progress is reported before the
            // step runs.
            try
            {
                // 0. Pre-flight safety checkpoint
                ReportProgress(1, 100, 4, "🛡️ Initializing Safety Architecture & Checkpoints...");
                // Each delay gets the token, so canceling during a pause throws
                // TaskCanceledException; that is an OperationCanceledException and ends in the
                // canceled result below.
                await Task.Delay(200, cancellationToken);

                // 1. Create System Restore Point
                ReportProgress(2, 100, 10, "🛡️ Creating System Restore Point: Planet Profile - " + profile.Name + "...");
                // A restore point that fails or throws does not stop the apply; restoreCreated is
                // false and the run goes on.
                try
                {
                    var restoreResult = await restoreService.CreateRestorePointAsync("Planet Profile - " + profile.Name, cancellationToken);
                    restoreCreated = restoreResult.Success;
                }
                catch
                {
                    restoreCreated = false;
                }

                ReportProgress(3, 100, 18, restoreCreated ? "🛡️ System Restore Point Created Successfully" : "🛡️ Proceeding with Registry Rollback Guard");
                await Task.Delay(150, cancellationToken);

                // 2. Detect hardware profile
                ReportProgress(4, 100, 24, "🧠 Analyzing PC Hardware Compatibility (GPU, RAM, Chassis)...");
                var hw = HardwareProfile.Detect();
                await Task.Delay(200, cancellationToken);

                // 3. Match and Filter tweaks
                var tweaksToApply = new List<(object tweak, string title)>();

                // ToDictionary throws on a duplicate key, even when the keys differ only in case,
                // and the general catch then returns a failed result before any tweak is applied.
                var tweakById = tweakManager.Tweaks.ToDictionary(t => t.Id, StringComparer.OrdinalIgnoreCase);
                var tweakByTitle = tweakManager.Tweaks.ToDictionary(t => t.Title, StringComparer.OrdinalIgnoreCase);
                var defById = tweakManager.Definitions.ToDictionary(d => d.Id, StringComparer.OrdinalIgnoreCase);
                var defByName = tweakManager.Definitions.ToDictionary(d => d.Name, StringComparer.OrdinalIgnoreCase);

                // A null list in a deserialized profile becomes an empty set, so a profile with
                // neither list applies no tweaks.
                var savedIdSet = new HashSet<string>(profile.AppliedTweakIds ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                var savedTitleSet = new HashSet<string>(profile.AppliedTweakTitles ?? new List<string>(), StringComparer.OrdinalIgnoreCase);

                // Each tweak is added at most once, matched by its Id or its Title; definitions
                // are matched in a separate pass by Id or Name, so both kinds can appear in the
                // list.
                foreach (var tweak in tweakManager.Tweaks)
                {
                    if (savedIdSet.Contains(tweak.Id) || savedTitleSet.Contains(tweak.Title))
                    {
                        tweaksToApply.Add((tweak, tweak.Title));
                    }
                }

                foreach (var def in tweakManager.Definitions)
                {
                    if (savedIdSet.Contains(def.Id) || savedTitleSet.Contains(def.Name))
                    {
                        tweaksToApply.Add((def, def.Name));
                    }
                }

                if (tweaksToApply.Count == 0 && profile.AppliedTweakTitles != null && profile.AppliedTweakTitles.Count > 0)
                {
                    foreach (var title in profile.AppliedTweakTitles)
                    {
                        if (tweakByTitle.TryGetValue(title, out var t))
                        {
                            tweaksToApply.Add((t, t.Title));
                        }
                        else if (defByName.TryGetValue(title, out var d))
                        {
                            tweaksToApply.Add((d, d.Name));
                        }
                    }
                }

                // Perform filtering
                var verifiedTweaks = new List<object>();

                // Tweak and TweakDefinition are held as object and told apart by pattern matching;
                // entries of any other type are neither applied nor counted as skipped.
                foreach (var (tweakObj, title) in tweaksToApply)
                {
                    if (tweakObj is Tweak t)
                    {
                        // A Tweak is checked with its own hardware Requirement; a rejected one is
                        // listed in skippedReasons and never applied.
                        if (!hw.IsTweakSafeAndSupported(t.Title, t.Description, t.Requirement))
                        {
                            var reason = GetHardwareIncompatibilityReason(t.Title, t.Requirement, hw);
                            skippedReasons.Add($"Skipped '{t.Title}': {reason}");
                        }
                        else
                        {
                            verifiedTweaks.Add(t);
                        }
                    }
                    else if (tweakObj is TweakDefinition d)
                    {
                        // Definitions have no Requirement, so they are checked with
                        // HardwareRequirement.Any, and the chassis tests in
                        // GetHardwareIncompatibilityReason never match them.
                        if (!hw.IsTweakSafeAndSupported(d.Name, d.Description, HardwareRequirement.Any))
                        {
                            var reason = GetHardwareIncompatibilityReason(d.Name, HardwareRequirement.Any, hw);
                            skippedReasons.Add($"Skipped '{d.Name}': {reason}");
                        }
                        else
                        {
                            verifiedTweaks.Add(d);
                        }
                    }
                }

                // Execute tweaks with live terminal progress
                int totalTweaks = Math.Max(1, verifiedTweaks.Count);
                // Math.Max keeps the percent below from dividing by zero when nothing was
                // verified; the loop then runs zero times and the later steps still happen.
                for (int i = 0; i < verifiedTweaks.Count; i++)
                {
                    // Cancellation is checked before each tweak, so a tweak that has started
                    // finishes before the run stops.
                    cancellationToken.ThrowIfCancellationRequested();

                    var tweakObj = verifiedTweaks[i];
                    string title = tweakObj is Tweak t ? t.Title : ((TweakDefinition)tweakObj).Name;

                    // The bar for tweaks runs from 26% to 84% of the whole. Example with 4 tweaks:
                    // i = 0 gives 26 + 0.25 × 58 = 40.5, and i = 3 gives 26 + 58 = 84.
                    double barPercent = 26 + ((i + 1) / (double)totalTweaks) * 58;
                    ReportProgress(5 + i, 100, Math.Min(84, barPercent), $"Applying Optimization {i + 1}/{totalTweaks}: {title}");

                    try
                    {
                        if (tweakObj is Tweak tweak)
                        {
                            // Only a result with Success set raises appliedCount; a failed result
                            // or an exception leaves it unchanged and the loop moves on, so
                            // appliedCount can be lower than the number of verified tweaks.
                            var result = await tweakManager.Apply(tweak, cancellationToken);
                            if (result.Success) appliedCount++;
                        }
                        else if (tweakObj is TweakDefinition def)
                        {
                            // This call is not given the cancellation token, so a definition that
                            // has started runs to the end.
                            var result = await tweakManager.ApplyAsync(def);
                            if (result.Success) appliedCount++;
                        }
                    }
                    catch { }

                    // The short delay gives the progress UI time to draw each line, and it also
                    // gives cancellation a point to take effect.
                    await Task.Delay(18, cancellationToken);
                }

                // 4. Configure FilterKeys if requested
                if (profile.ConfigureFilterKeys)
                {
                    // The step numbers after the loop start at totalTweaks + 6, just past the last
                    // tweak step, which is 4 + totalTweaks, so steps keep rising.
                    ReportProgress(totalTweaks + 6, 100, 88, $"⚡ Configuring FilterKeys 0-Delay ({profile.FilterKeysDelayMs}ms / {profile.FilterKeysRepeatMs}ms)...");
                    try
                    {
                        // Uses the delay and repeat values saved in the profile; an error is
                        // swallowed, and the profile still counts as applied.
                        FilterKeysService.SetFilterKeysPro(true, profile.FilterKeysDelayMs, profile.FilterKeysRepeatMs, false);
                    }
                    catch { }
                    await Task.Delay(100, cancellationToken);
                }

                // 5. Activate Timer Resolution 0.500ms
                if (profile.AutoLockTimerResolution)
                {
                    ReportProgress(totalTweaks + 7, 100, 94, "⏱️ Locking Kernel Timer to 0.500ms Precision...");
                    try
                    {
                        // Runs only when the profile enables AutoLockTimerResolution; like the
                        // FilterKeys step, its errors are ignored.
                        TimerResolutionService.Instance.Lock05ms();
                    }
                    catch { }
                    await Task.Delay(100, cancellationToken);
                }


                // Completion
                ReportProgress(totalTweaks + 8, 100, 100, $"✨ Profile '{profile.Name}' applied! ({appliedCount} optimizations active)");
                await Task.Delay(200, cancellationToken);

                // Success is true even when no tweak applied or all were skipped; callers should
                // read the applied and skipped counts.
                return new ProfileApplyResult(true, profile.Name, appliedCount, skippedReasons.Count, skippedReasons, restoreCreated);
            }
            catch (OperationCanceledException)
            {
                // Applies only to cancellation; appliedCount and skippedReasons show how far the
                // run got, and tweaks already applied stay applied.
                return new ProfileApplyResult(false, profile.Name, appliedCount, skippedReasons.Count, skippedReasons, restoreCreated, "Operation canceled by user.");
            }
            catch (Exception ex)
            {
                // Any other escaping exception, such as duplicate keys while matching, ends the
                // run with its message as the failure text.
                return new ProfileApplyResult(false, profile.Name, appliedCount, skippedReasons.Count, skippedReasons, restoreCreated, ex.Message);
            }

            // Captures progressCallback and skippedReasons, so each report carries the current
            // skip count; all skips are recorded before the tweak loop starts, so from that point
            // on the count stays fixed.
            void ReportProgress(int step, int total, double percent, string msg)
            {
                progressCallback?.Invoke(new ProfileApplyProgress(step, total, percent, msg, skippedReasons.Count));
            }
        }

        /// <summary>
        /// Called only after IsTweakSafeAndSupported has rejected a tweak, and it works out a
        /// readable reason on its own. The first check that matches wins, in order: chassis, then
        /// RAM for kernel paging, then GPU vendor, then OS, with a general message if none match.
        /// </summary>
        private static string GetHardwareIncompatibilityReason(string title, HardwareRequirement requirement, HardwareProfile hw)
        {
            if (requirement == HardwareRequirement.Desktop && hw.IsLaptop)
                return "Requires Desktop chassis (skipped to prevent laptop thermal throttling)";
            if (requirement == HardwareRequirement.Laptop && hw.IsDesktop)
                return "Requires Laptop chassis";
            // The test is below 15 GB of reported RAM, so a system that reports 15 GB is not given
            // this reason.
            if (title.Contains("Disable Kernel Paging", StringComparison.OrdinalIgnoreCase) && hw.TotalRamGb < 15)
                return $"Requires 16GB+ RAM (System has {hw.TotalRamGb}GB; disabled to prevent BSOD lockups)";
            if (title.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase) && !hw.IsNvidiaGpu)
                return "Requires NVIDIA GPU";
            if (title.Contains("Windows 11", StringComparison.OrdinalIgnoreCase) && !hw.IsWindows11)
                return "Requires Windows 11";
            return "Incompatible with target system hardware specifications";
        }

        /// <summary>
        /// Builds a fixed preset by title only; CreatedAt and AppVersion are not set, so they keep
        /// the PlanetProfile defaults. FilterKeys is enabled with a 150 ms delay and a 25 ms
        /// repeat.
        /// </summary>
        private static PlanetProfile CreateDefaultEsportsPreset()
        {
            return new PlanetProfile
            {
                Id = "preset_esports_standard",
                Name = "Esports Zero Latency Standard",
                Description = "Standard competitive esports profile. Applies MMCSS 0% responsiveness, Nagle TCPNoDelay, Win32 Priority 0x26, and 0-delay FilterKeys.",
                AuthorGamerTag = "Planet Tweaks",
                AuthorAvatarId = "planet",
                ThemeId = "mocha",
                AutoLockTimerResolution = true,
                ConfigureFilterKeys = true,
                FilterKeysDelayMs = 150,
                FilterKeysRepeatMs = 25,
                AppliedTweakTitles = new List<string>
                {
                    "Win32PrioritySeparation (Esports Standard 0x26)",
                    "SystemResponsiveness (MMCSS Gaming Optimal 0%)",
                    "NetworkThrottlingIndex (MMCSS Unthrottled)",
                    "Disable Nagle's Algorithm (TCPNoDelay)",
                    "TcpAckFrequency (Immediate ACK)",
                    "Disable Game DVR",
                    "Disable Dynamic P-State Throttling (Autonomous Mode)",
                    "Disable Core Parking (Power Setting Override)",
                    "Full Screen Exclusive Priority",
                    "Disable Power Throttling",
                    "Disable Telemetry & Diagnostic Data Collection"
                }
            };
        }
    }
}
