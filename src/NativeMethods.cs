namespace planet_tweaks;

/// <summary>
/// Small Win32 interop helpers shared by the window's dialogs.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Hands a WPF window's handle to Windows Forms dialogs as their owner.
    /// </summary>
    internal sealed class Win32WindowWrapper(IntPtr handle) : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; } = handle;
    }
}
