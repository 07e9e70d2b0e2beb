namespace planet_tweaks.Services;

/// <summary>
/// One known "ghost" app: its card texts and the services and processes it leaves running.
/// </summary>
public sealed class GhostAppDefinition
{
    public string Icon { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string ImpactDescription { get; init; } = string.Empty;
    public List<string> ServiceNames { get; init; } = new();
    public List<string> ProcessNames { get; init; } = new();

    /// <summary>
    /// The apps the App Optimizer page tracks, in card order.
    /// </summary>
    public static IReadOnlyList<GhostAppDefinition> All { get; } = new List<GhostAppDefinition>
    {
        new() { Icon = "🖥️", Name = "AnyDesk", Category = "Remote Access", Description = "Remote desktop service that boots with Windows and listens for connections.", ImpactDescription = "Idle network listener & boot delay", ServiceNames = { "AnyDesk" }, ProcessNames = { "AnyDesk" } },
        new() { Icon = "📡", Name = "TeamViewer", Category = "Remote Access", Description = "Remote control service kept running in the background for incoming sessions.", ImpactDescription = "Background network polling", ServiceNames = { "TeamViewer" }, ProcessNames = { "TeamViewer", "TeamViewer_Service", "tv_w32", "tv_x64" } },
        new() { Icon = "🎮", Name = "Epic Games", Category = "Game Launcher", Description = "Epic Online Services and the launcher's web helpers stay resident after a session.", ImpactDescription = "Chromium helpers & update checks", ServiceNames = { "EpicOnlineServices" }, ProcessNames = { "EpicGamesLauncher", "EpicWebHelper" } },
        new() { Icon = "🐍", Name = "Razer Synapse", Category = "Peripheral", Description = "Synapse, Chroma and action services start on boot even with no Razer device in use.", ImpactDescription = "USB polling & RGB service overhead", ServiceNames = { "Razer Synapse Service", "RzActionSvc", "Razer Chroma SDK Service" }, ProcessNames = { "Razer Synapse Service", "Razer Synapse 3", "RazerCentralService" } },
        new() { Icon = "🖱️", Name = "Logitech G Hub", Category = "Peripheral", Description = "G Hub's updater service and agent keep running in the tray between games.", ImpactDescription = "Agent CPU wake-ups & updater checks", ServiceNames = { "LGHUBUpdaterService" }, ProcessNames = { "lghub", "lghub_agent", "lghub_updater", "lghub_system_tray" } },
        new() { Icon = "💬", Name = "Discord", Category = "Communication", Description = "Electron client that keeps its renderer and update processes alive in the tray.", ImpactDescription = "Electron RAM & GPU hook overhead", ProcessNames = { "Discord" } },
        new() { Icon = "🎵", Name = "Spotify", Category = "Music", Description = "Chromium-based client that stays resident and streams in the background.", ImpactDescription = "CEF renderer RAM & network use", ProcessNames = { "Spotify" } }
    };
}
