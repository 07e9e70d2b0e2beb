using System.Windows.Controls;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for issue 5 ("Dashboard and Pro Packs"); replaced by the real code.
/// </summary>
public partial class MainWindow
{
    // UPT modal: each checkbox with the pack item it selects (4.cs:63, Pro.cs:27, 12:506).
    private List<(CheckBox Cb, UltraProItem Item)> uptItemCheckboxes = new();

    // Score badge that OpenUptModal builds (12:592-611, 12:920).
    private Border? optimizationScoreBadge;
    private TextBlock? optimizationScoreText;

    private void PerformScoreEngineAnimation(int optimizedScore) => throw new NotImplementedException();

    private Task ToggleTimerResolutionAsync() => throw new NotImplementedException();

    private Task QuickFlushRamAsync() => throw new NotImplementedException();

    private void UpdateHardwareHud() => throw new NotImplementedException();

    // Called at 8:138; the join points it at PurgeMemory_Click (31:23).
    private Task ExecuteGodModeBoostAsync() => throw new NotImplementedException();

    // Called at 8:853; the join points it at ShowUptModal (4.cs:38).
    private Task OpenBoosterModalAsync(OptimizationProfileType profileType) => throw new NotImplementedException();
}
