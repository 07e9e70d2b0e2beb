using System.Windows;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for issue 16 ("System Restore, Logs and Spec Switcher pages"); replaced by the real code.
/// </summary>
public partial class MainWindow
{
    // Every message ShowNotification reported since start, shown on the Logs page.
    private List<string> _activityLog = new();

    private void CreateRestorePoint_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void CreateSafetyPoint_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void CloseSystemRestoreOverlay_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private Task RenderSystemRestoreCategoryAsync() => throw new NotImplementedException();

    private Task RenderLogsAsync() => throw new NotImplementedException();

    private Task RenderSpecSwitcherAsync() => throw new NotImplementedException();
}
