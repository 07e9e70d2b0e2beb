using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Domain;

namespace planet_tweaks;

// Compile-first stubs for issue 7 (macros, macro tester and Latency Lab); replaced by the
// issue's real code.
public partial class MainWindow
{
    // Key tester readouts read by src/MainWindow.20.xaml.cs:154-248 (rateReadout is with the
    // FilterKeys fields of issue 6).
    private TextBox testBox = null!;
    private TextBlock keyReadout = null!;
    private TextBlock timeReadout = null!;
    private TextBlock repeatDelayReadout = null!;

    private Task RenderMacrosAsync() => throw new NotImplementedException();

    private void StartMacroKeyRecording(MacroDefinition macro, string field, Button button) => throw new NotImplementedException();

    private void MacroTesterTopBtn_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private Task RenderLatencyLabAsync() => throw new NotImplementedException();

    // Called only from src/MainWindow.11.xaml.cs:121-124; the join re-points those calls
    // to CreateStatCard (same signature), and this stub goes.
    private Border CreateMetricCard(string label, out TextBlock valText, string initVal, System.Windows.Media.Brush valColor, int colIndex) => throw new NotImplementedException();
}
