using System.Windows;
using System.Windows.Controls;

namespace planet_tweaks;

// Compile-first stubs for issue 6 (keyboard input: Keyboard Manager, FilterKeys, panic key,
// Snap Tap, anti-ghosting); replaced by the real code.
public partial class MainWindow
{
    // FilterKeys card controls read by src/MainWindow.20.xaml.cs:56-125.
    private Border card = null!;
    private Border statusBadge = null!;
    private TextBlock statusLabel = null!;
    private TextBlock delayReadout = null!;
    private TextBlock rateReadout = null!;
    private Button compBtn = null!;
    private Button disableBtn = null!;
    private Slider delaySlider = null!;
    private Slider rateSlider = null!;

    private Task RenderKeyboardManagerAsync() => throw new NotImplementedException();

    private Task<string?> CaptureNextInputAsync(bool allowLeftClick) => throw new NotImplementedException();

    private void StartPanicKeyRecording(TextBlock keyReadout, Button bindBtn, Border card) => throw new NotImplementedException();

    private Task ClearPanicKeyAsync(TextBlock keyReadout, Button bindBtn, Border card) => throw new NotImplementedException();

    private Task InitializeKeyboardInputAsync() => throw new NotImplementedException();

    private void RenderRandomAntiGhostingView() => throw new NotImplementedException();

    // Called only from src/MainWindow.2.cs:319 and :327-329; the join re-points those
    // calls to FilterKeysApplyBtn_Click and the other FilterKeys handlers, and these stubs go.
    private void ApplyCustomSettings(int delayMs, int repeatMs) => throw new NotImplementedException();
    private void ApplyCompetitiveSettings() => throw new NotImplementedException();
    private void ApplyTurboSettings() => throw new NotImplementedException();
    private void DisableFilterKeys() => throw new NotImplementedException();

    private sealed partial class RolloverTestContext
    {
        internal void ApplyFix_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

        internal void UndoFix_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }
}
