namespace planet_tweaks.Services;

public sealed class SnapTapConfig
{
    public bool IsEnabled { get; set; }
    public bool EnableForwardBack { get; set; }
}
