using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

// Compile-first stubs for issue 8 (Game Booster, App Optimizer and ghost apps, MSI & USB
// latency, P-core card); replaced by the real code.
public partial class MainWindow
{
    // App Optimizer bulk buttons and rows (src/MainWindow.xaml.TabPages.cs, 21.xaml.cs:39).
    private Button revertAllBtn = null!;
    private List<(Tweak, CheckBox, TextBlock, Border, Color)> allToggles = new();

    // Ghost app section read by src/MainWindow.24.xaml.cs.
    private StackPanel ghostCardsStack = null!;
    private TextBlock ghostStatusSummaryText = null!;
    private Button scanGhostBtn = null!;
    private Button freezeAllGhostBtn = null!;

    // Telemetry scanner read by src/MainWindow.23.xaml.cs.
    private Button refreshBtn = null!;
    private StackPanel ghostTelemetryStack = null!;
    private StackPanel ghostBlockerStack = null!;
    private TextBlock telCountText = null!;
    private TextBlock blkCountText = null!;

    private Task RenderGameBoosterAsync() => throw new NotImplementedException();

    private string t(string key, params object[] args) => throw new NotImplementedException();

    private void UpdateCounters() => throw new NotImplementedException();

    private void RefreshAllStatuses() => throw new NotImplementedException();

    // Called only from src/MainWindow.13.xaml.cs; the joins re-point these calls
    // (UpdateBadge → UpdateTweakStatusBadge, RunGhostWatchdogScanAsync → ScanGhostAppsUiAsync,
    // RunFreezeAllGhostAppsAsync → TweaksPageScope.FreezeAllGhostBtn_Click), and these stubs go.
    private void UpdateBadge(bool enabled) => throw new NotImplementedException();
    private Task RunGhostWatchdogScanAsync() => throw new NotImplementedException();
    private Task RunFreezeAllGhostAppsAsync() => throw new NotImplementedException();

    private sealed partial class BoosterPageScope
    {
        public MainWindow owner = null!;
        public Button boostBtn = null!;
        public List<(CheckBox, TaskProcessInfo)> checkItems = null!;
    }

    private sealed partial class TweaksPageScope
    {
        private Task RenderGhostHunterAsync() => throw new NotImplementedException();
    }
}
