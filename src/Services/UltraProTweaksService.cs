using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Builds the Ultimate Pro Tweak packs from the catalogue and applies or reverts them.
/// </summary>
public sealed class UltraProTweaksService
{
    // Title fragments (matched ignoring case) each pack takes from the catalogue; the modal's
    // recommendation badges test the same fragments.
    private static readonly string[] FpsEntries =
    {
        "DirectX Flip", "GPU Task Priority", "Game Thread Priority", "Power Throttling",
        "Game DVR Full System", "Win32 Priority Separation", "Unpark All CPU Cores",
        "CPU Core Parking", "MMCSS Clock Rate", "Windows Game Mode"
    };

    private static readonly string[] LatencyEntries =
    {
        "Pointer Precision", "Keyboard Repeat Delay", "Disable DWM Flush Latency",
        "Flatten Smooth Mouse Curves", "System Responsiveness"
    };

    private static readonly string[] ControllerEntries =
    {
        "USB Selective Suspend", "Global Timer Resolution", "IRQ Priority", "Mouse Data Queue Size"
    };

    private static readonly string[] NetworkEntries =
    {
        "NetworkThrottlingIndex (MMCSS Unthrottled)", "Disable Nagle's Algorithm (TCPNoDelay)", "TcpAckFrequency (Immediate ACK)"
    };

    private static readonly string[] SnappyEntries =
    {
        "Strip Win32 User Preferences Animation Mask", "Instant Window Minimize/Maximize (0-Delay Snappy Windows)", "TRIM"
    };

    private static readonly string[] PhantomEntries =
    {
        "Disable Search Indexer Background Spikes", "Disable Edge Background Mode & Startup Boost",
        "Disable Google Chrome Background Mode", "Disable Discord In-Game Overlay",
        "Disable Discord Hardware Acceleration", "Disable Spotify Hardware Acceleration",
        "Disable Spotify Background Startup and Web Helper", "Disable Steam Web View Smooth Scrolling"
    };

    private static readonly string[] DeAnimationEntries =
    {
        "Disable Chromium Window & Tab Animations (Chrome)", "Disable Chromium Window & Tab Animations (Edge)",
        "Strip Win32 User Preferences Animation Mask", "Disable DWM Window Shake & Aero Snap Delay",
        "Instant Window Minimize/Maximize (0-Delay Snappy Windows)"
    };

    private static readonly string[] TelemetryEntries = { "Disable Telemetry & Diagnostic Data Collection" };

    private const string DefaultEyebrow = "⚡ ULTIMATE PRO TWEAK PACK";

    public UltraProProfile GenerateProfile(TweakManager tweakManager, SystemSnapshot snapshot, HardwareProfile hardware, OptimizationProfileType profileType) =>
        BuildProfile(tweakManager.Tweaks, tweakManager.Definitions, hardware, profileType, snapshot);

    /// <summary>
    /// The pack over the given catalogue entries, in catalogue order (Tweaks, then Definitions),
    /// each entry once. Without a snapshot the hardware line names only RAM and chassis.
    /// </summary>
    internal static UltraProProfile BuildProfile(IEnumerable<Tweak> tweaks, IEnumerable<TweakDefinition> definitions, HardwareProfile hardware, OptimizationProfileType profileType, SystemSnapshot? snapshot)
    {
        var (title, eyebrow, summary, entries) = GetPack(profileType);
        bool OnList(string entryTitle) => entries.Any(e => entryTitle.Contains(e, StringComparison.OrdinalIgnoreCase));

        var items = tweaks.Where(t => OnList(t.Title))
            .Select(t => new UltraProItem(t.Title, t.Category, t.Description, t.Risk, t, t.IsSupported && hardware.Supports(t.Requirement)))
            .Concat(definitions.Where(d => OnList(d.Title))
                .Select(d => new UltraProItem(d.Title, d.Category, d.Description, d.Risk, d, d.IsSupported && hardware.Supports(d.Requirement))))
            .ToList();

        string hardwareSummary = (snapshot != null ? $"{snapshot.Cpu} · {snapshot.Gpu} · " : "")
            + $"{hardware.TotalRamGb:0} GB RAM · {(hardware.IsLaptop ? "Laptop" : "Desktop")}";

        return new UltraProProfile(title, eyebrow, summary, hardwareSummary, profileType, items);
    }

    /// <summary>
    /// Title, eyebrow, card text and catalogue entries of each pack. The titles are the card
    /// titles plus " Secret Pack", except the named pro packs that GetShortProfileTitle shortens.
    /// </summary>
    private static (string Title, string Eyebrow, string Summary, string[] Entries) GetPack(OptimizationProfileType profileType) => profileType switch
    {
        OptimizationProfileType.MaxFps => ("Maximum FPS Boost Secret Pack", DefaultEyebrow,
            "DirectX Flip presentation, GameDVR removal, and 3D GPU scheduling priority.", FpsEntries),
        OptimizationProfileType.ClixMaxFps => ("Clix & Bugha Max FPS Secret Pack", "ENDGAME STABILITY",
            "DirectX Flip Model presentation, Power Throttling stripper, GameDVR removal, and unlocked aggressive CPU turbo states.", FpsEntries),
        OptimizationProfileType.PotatoMaxFps => ("Potato PC & Ultra Max FPS Secret Pack", DefaultEyebrow,
            "Completely strips Windows transparency, compositor passes, taskbar animations, and background telemetry for maximum raw FPS on low-end hardware.",
            FpsEntries.Concat(DeAnimationEntries).Concat(TelemetryEntries).ToArray()),
        OptimizationProfileType.LowLatencyInput => ("Zero Input Delay & Latency Secret Pack", DefaultEyebrow,
            "Raw 1:1 mouse input, 20ms keyboard repeat delay, and USB suspend disablement.", LatencyEntries),
        OptimizationProfileType.PeterbotZeroDelay => ("Peterbot & Mongraal 0-Delay Secret Pack", "FNCS CHAMPION GRADE",
            "Extreme raw input response, high-precision timer pacing, pure 1:1 hardware aim, and zero compositor latency.", LatencyEntries),
        OptimizationProfileType.MeroControllerResponse => ("Mero Controller Overclock & Response Pack", "ZERO CONTROLLER LAG",
            "Low-latency controller polling, USB suspend stripper, WASAPI audio acceleration, and hardware RTC timer pacing.", ControllerEntries),
        OptimizationProfileType.NetworkPing => ("Mongraal 0-Ping & Wall-Take Secret Pack", DefaultEyebrow,
            "Nagle bypass, 1:1 TCP ACK frequency, CTCP congestion, and NIC interrupt moderation for 0ms wall-takes.", NetworkEntries),
        OptimizationProfileType.SnappyWindows => ("Snappy & Fast Windows Secret Pack", DefaultEyebrow,
            "Eliminates UI delay timers, instant right-click menu, and automated SSD TRIM.", SnappyEntries),
        OptimizationProfileType.PhantomPurge => ("Phantom Purge & Standby Secret Pack", DefaultEyebrow,
            "Kills background worker loops across Edge, Chrome, Discord, and Steam. Disables startup boost and keeps RAM 100% dedicated to gaming.", PhantomEntries),
        OptimizationProfileType.DeAnimationPurge => ("Zero Animation Purge Secret Pack", DefaultEyebrow,
            "Strips window zoom swoops, menu fades, taskbar slides, transparency, and Chrome tab animations for 0ms snappy response.", DeAnimationEntries),
        _ => ("All-In-One Master Secret Pack", "👑 PRO ESPORTS TOURNAMENT PROFILES",
            "Curated 1-click profiles modeled after top competitive players. Each pack applies a tailored combination of latency, CPU, and rendering optimizations. You can unselect any tweaks you wish before applying.",
            FpsEntries.Concat(LatencyEntries).Concat(ControllerEntries).Concat(NetworkEntries).Concat(SnappyEntries)
                .Concat(PhantomEntries).Concat(DeAnimationEntries).Concat(TelemetryEntries).Distinct().ToArray())
    };

    /// <summary>
    /// Takes a restore point first (a failure there does not stop the run), then applies each
    /// supported item in order, reporting (index, count, name) before each one.
    /// </summary>
    public async Task<UltraProResult> ApplyProfileAsync(UltraProProfile profile, TweakManager tweakManager, SystemRestoreService systemRestore, IProgress<(int idx, int total, string task)> progress, CancellationToken cancellationToken)
    {
        try
        {
            await systemRestore.CreateRestorePointAsync("Planet Tweaks - " + profile.Title, cancellationToken);
        }
        catch
        {
            // No restore point (System Protection off, no powershell) still lets the pack run.
        }

        var supported = profile.Items.Where(i => i.IsSupported).ToList();
        var errors = new List<string>();
        int applied = 0;
        bool requiresRestart = false;

        for (int i = 0; i < supported.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = supported[i];
            progress.Report((i + 1, supported.Count, item.Name));

            OperationResult result;
            bool itemRestart;
            if (item.TweakObject is Tweak tweak)
            {
                result = await tweakManager.Apply(tweak, cancellationToken);
                itemRestart = tweak.RequiresRestart;
            }
            else if (item.TweakObject is TweakDefinition definition)
            {
                result = await tweakManager.Apply(definition, cancellationToken);
                itemRestart = definition.RequiresRestart;
            }
            else
            {
                continue;
            }

            if (result.Success)
            {
                applied++;
                requiresRestart |= itemRestart;
            }
            else
            {
                errors.Add($"{item.Name}: {result.Error ?? result.Message}");
            }
        }

        string message = errors.Count == 0
            ? $"✓ {profile.Title}: {applied} optimizations applied."
            : $"{profile.Title}: {applied} of {supported.Count} applied, {errors.Count} failed ({errors[0]}).";
        if (requiresRestart) message += " Restart your PC for the changes to take full effect.";
        return new UltraProResult(errors.Count == 0, applied, supported.Count, message, errors, requiresRestart);
    }

    /// <summary>
    /// Reverts each supported item: a Tweak through its undo command (one without, such as a
    /// maintenance task, is left alone), a definition back to its stock value.
    /// </summary>
    public async Task<UltraProResult> RevertProfileAsync(UltraProProfile profile, TweakManager tweakManager, IProgress<(int idx, int total, string task)> progress, CancellationToken cancellationToken)
    {
        var supported = profile.Items.Where(i => i.IsSupported).ToList();
        var errors = new List<string>();
        int reverted = 0;

        for (int i = 0; i < supported.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = supported[i];
            progress.Report((i + 1, supported.Count, item.Name));

            OperationResult result;
            if (item.TweakObject is Tweak tweak)
            {
                if (string.IsNullOrWhiteSpace(tweak.UndoCmd)) continue;
                result = await tweakManager.Revert(tweak, cancellationToken);
            }
            else if (item.TweakObject is TweakDefinition definition)
            {
                result = await tweakManager.RestoreAsync(definition, new TweakState(TweakStatus.Disabled, "Stock Configuration", definition.StockValue));
            }
            else
            {
                continue;
            }

            if (result.Success) reverted++;
            else errors.Add($"{item.Name}: {result.Error ?? result.Message}");
        }

        string message = errors.Count == 0
            ? $"↩ {profile.Title}: {reverted} optimizations reverted."
            : $"{profile.Title}: {reverted} of {supported.Count} reverted, {errors.Count} failed ({errors[0]}).";
        return new UltraProResult(errors.Count == 0, reverted, supported.Count, message, errors);
    }
}
