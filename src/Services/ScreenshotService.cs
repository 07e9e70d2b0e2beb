namespace planet_tweaks.Services;

/// <summary>
/// Saves PrintScreen captures from the clipboard to Pictures\Screenshots while attached to the window.
/// </summary>
public sealed class ScreenshotService
{
    public void Attach(IntPtr windowHandle) => throw new NotImplementedException();

    public void Detach() => throw new NotImplementedException();
}
