using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;

namespace planet_tweaks;

public partial class MainWindow
{
    // Restore All (MainWindow.xaml.RevertAll.cs) walks these rows; applyAllBtn is declared with the Hone Tweaks page.
    private Button revertAllBtn = null!;
    private List<(Tweak, CheckBox, TextBlock, Border, Color)> allToggles = new();

    // The ghost app section of the App Optimizer page, rescanned by ScanGhostAppsUiAsync.
    private StackPanel ghostCardsStack = null!;
    private TextBlock ghostStatusSummaryText = null!;
    private Button scanGhostBtn = null!;
    private Button freezeAllGhostBtn = null!;

    // The telemetry scanner of MainWindow.GhostAppsRefresh.cs; no page hosts it.
    private Button refreshBtn = null!;
    private StackPanel ghostTelemetryStack = null!;
    private StackPanel ghostBlockerStack = null!;
    private TextBlock telCountText = null!;
    private TextBlock blkCountText = null!;

    private static readonly Dictionary<string, string> AppOptimizerTexts = new()
    {
        ["ENABLING_OPTIMIZATION"] = "Enabling {0}...",
        ["RESTORING_DEFAULT"] = "Restoring {0} to default...",
        ["APPLIED_SUCCESS"] = "✓ {0} applied.",
        ["REVERTED_SUCCESS"] = "↩ {0} reverted to default.",
        ["APPLYING_ALL_OPTIMIZATIONS"] = "Applying all app optimizations...",
        ["ALL_OPTIMIZATIONS_APPLIED"] = "✓ All app optimizations applied.",
        ["REVERTING_TO_STOCK"] = "Reverting all app tweaks to stock...",
        ["ALL_OPTIMIZATIONS_REVERTED"] = "↩ All app optimizations reverted to stock."
    };

    /// <summary>
    /// The App Optimizer status text for key, formatted with args; an unknown key is returned as
    /// it is.
    /// </summary>
    private string AppOptimizerText(string key, params object[] args)
        => AppOptimizerTexts.TryGetValue(key, out var format) ? string.Format(format, args) : key;

    /// <summary>
    /// Re-reads each row's tweak and sets its badge to what the system now holds.
    /// </summary>
    private async void RefreshAllStatuses()
    {
        foreach (var (tweak, _, statusText, pill, color) in allToggles)
        {
            var status = await tweakManager.CheckStatus(tweak);
            UpdateTweakStatusBadge(pill, statusText, color, status.Status == TweakStatus.Enabled);
        }
    }

    private sealed partial class TweaksPageScope
    {
        private Task RenderGhostHunterAsync() => owner.ScanGhostAppsUiAsync();
    }
}
