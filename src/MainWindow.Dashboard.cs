using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Dashboard actions (timer lock, quick RAM flush, live HUD) and the UPT modal's shared state.
/// </summary>
public partial class MainWindow
{
    // UPT modal: each checkbox with the pack item it selects, in pack order.
    private List<(CheckBox Cb, UltraProItem Item)> uptItemCheckboxes = new();

    // Score badge that OpenUptModal builds.
    private Border? optimizationScoreBadge;
    private TextBlock? optimizationScoreText;

    // Set while a HUD refresh runs, so a slow WMI read does not stack up timer ticks.
    private bool isHardwareHudUpdating;

    /// <summary>
    /// Fades the modal's score badge in once the boosted score is written into it.
    /// </summary>
    private void PerformScoreEngineAnimation(int optimizedScore)
    {
        if (optimizationScoreBadge == null) return;
        optimizationScoreBadge.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(600)));
    }

    /// <summary>
    /// Locks the timer at 0.5 ms, or gives the stock resolution back when it is locked, then
    /// redraws the Dashboard so the badge and the button show the new state.
    /// </summary>
    private async Task ToggleTimerResolutionAsync()
    {
        var timer = TimerResolutionService.Instance;
        bool wasLocked = timer.IsLocked05ms;
        if (wasLocked) timer.RestoreStock();
        else timer.Lock05ms();

        if (wasLocked)
            ShowNotification($"⏱️ Stock timer restored · {timer.CurrentResolutionMs:F3} ms", true);
        else if (timer.IsLocked05ms)
            ShowNotification($"⚡ Timer locked · {timer.CurrentResolutionMs:F3} ms", true);
        else
            ShowNotification($"Could not lock the timer · {timer.CurrentResolutionMs:F3} ms", false);

        await RenderDashboardAsync();
    }

    /// <summary>
    /// Purges RAM and reports what it freed; the card keeps its figures until the next render.
    /// </summary>
    private async Task QuickFlushRamAsync()
    {
        var result = await MemoryOptimizerService.PurgeMemoryAsync();
        ShowNotification($"⚡ Freed {result.BytesFreed / 1048576.0:F0} MB RAM", true);
    }

    /// <summary>
    /// Reads the sensors off the UI thread, then writes the Dashboard's live fields in the
    /// formats the render uses. Each field is null until a Dashboard has been drawn.
    /// </summary>
    private async void UpdateHardwareHud()
    {
        if (isHardwareHudUpdating) return;
        isHardwareHudUpdating = true;
        try
        {
            await Task.Run(hardwareMonitor.Refresh);
        }
        finally
        {
            isHardwareHudUpdating = false;
        }

        var hw = hardwareMonitor;
        double ramPct = hw.RamTotalGb > 0 ? (hw.RamUsedGb / hw.RamTotalGb) * 100 : 0;
        if (cpuLiveValueText != null) cpuLiveValueText.Text = $"{hw.CpuUsagePercent:F0}%";
        if (cpuLiveBar != null) cpuLiveBar.Value = hw.CpuUsagePercent;
        if (cpuClockText != null) cpuClockText.Text = $"{hw.CpuClockSpeedGhz:F2} GHz";
        if (cpuTempText != null) cpuTempText.Text = $"{hw.CpuTempCelsius:F0}°C";
        if (ramLiveValueText != null) ramLiveValueText.Text = $"{ramPct:F0}%";
        if (ramLiveBar != null) ramLiveBar.Value = ramPct;
        if (ramUsedText != null) ramUsedText.Text = $"{hw.RamUsedGb:F1} GB";
        if (ramFreeText != null) ramFreeText.Text = $"{(hw.RamTotalGb - hw.RamUsedGb):F1} GB";
        if (gpuTempText != null) gpuTempText.Text = $"{hw.GpuTempCelsius:F0}°C";
    }
}
