namespace planet_tweaks.Services;

/// <summary>
/// Groups processes by kind, from user applications, games and browsers to system, driver, audio
/// and network components, with Unknown last.
/// </summary>
public enum ProcessCategory
{
    UserApplication,
    Game,
    GameLauncher,
    Browser,
    ChatCommunication,
    Development,
    Overlay,
    BackgroundApplication,
    WindowsSystem,
    WindowsSecurity,
    DriverHardware,
    GpuGraphics,
    Audio,
    Network,
    Unknown
}
