namespace planet_tweaks.Services;

/// <summary>
/// Crosshair overlay switch called by the Settings crosshair card; used only by MainWindow.3.xaml.cs:163-170, which issue 12's join re-points to ToggleCrosshairOverlay_Click.
/// </summary>
public sealed class CrosshairOverlayService
{
    public static CrosshairOverlayService Instance => throw new NotImplementedException();

    public void Initialize(AppSettings settings) => throw new NotImplementedException();

    public void HideOverlay() => throw new NotImplementedException();
}
