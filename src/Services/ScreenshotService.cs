using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace planet_tweaks.Services;

/// <summary>
/// Saves PrintScreen captures from the clipboard to Pictures\Screenshots while attached to the window.
/// </summary>
public sealed class ScreenshotService
{
    private const int WM_CLIPBOARDUPDATE = 0x031D;

    private HwndSource? source;
    private IntPtr attachedHandle;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

    /// <summary>
    /// Listens for clipboard changes on the window; a second call while attached changes nothing.
    /// </summary>
    public void Attach(IntPtr windowHandle)
    {
        if (source != null || windowHandle == IntPtr.Zero) return;
        source = HwndSource.FromHwnd(windowHandle);
        if (source == null) return;
        source.AddHook(WndProc);
        AddClipboardFormatListener(windowHandle);
        attachedHandle = windowHandle;
    }

    public void Detach()
    {
        if (source == null) return;
        RemoveClipboardFormatListener(attachedHandle);
        source.RemoveHook(WndProc);
        source = null;
        attachedHandle = IntPtr.Zero;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_CLIPBOARDUPDATE && AppSettings.Instance.AutoSaveScreenshots)
        {
            try
            {
                if (System.Windows.Clipboard.ContainsImage() && System.Windows.Clipboard.GetImage() is BitmapSource image)
                {
                    SaveImage(image);
                }
            }
            catch
            {
                // Another program may hold the clipboard open; that capture is skipped.
            }
        }
        return IntPtr.Zero;
    }

    private static void SaveImage(BitmapSource image)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Screenshots");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, $"Screenshot_{DateTime.Now:yyyyMMdd_HHmmss}.png");
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = File.Create(path);
        encoder.Save(stream);
    }
}
