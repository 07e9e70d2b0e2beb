using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for issue 4 ("Tweak engine, catalogue and tweak pages"); replaced by the real code.
/// </summary>
public partial class MainWindow
{
    // Hone Tweaks page (21:37, 21:58; applyAllBtn also at TabPages.cs:20).
    private Button applyAllBtn = null!;
    private Button rollbackHoneBtn = null!;
    private List<Tweak> honeTweaks = new();

    // Applied Tweaks inspector (29:25/61/87, MainWindow_Tweaks.cs:24).
    private StackPanel listContainer = null!;
    private TextBlock countBadgeText = null!;
    private Button rollbackAllBtn = null!;

    private Task AddCompactTemplateTweakCardAsync(Tweak tweak) => throw new NotImplementedException();

    private Task AddCompactDefinitionTweakCardAsync(TweakDefinition definition) => throw new NotImplementedException();

    private Border CreateCategoryBatchHeader(string category, int total, int safe, int applied, int pending) => throw new NotImplementedException();

    private Border CreateDeepCleanerCard() => throw new NotImplementedException();

    private Task RenderHoneTweaksAsync() => throw new NotImplementedException();

    private Task RefreshDashboardAsync() => throw new NotImplementedException();

    private Task RefreshTemplateTabsAsync() => throw new NotImplementedException();

    // Called from the full tweak card (12:315, 12:332, 12:353); the joins point these calls at
    // RevertTweak_Click, ApplyTweak and OnDeleteTweak.
    private void RevertSingle(Tweak tweak) => throw new NotImplementedException();

    private void ApplySingle(Tweak tweak) => throw new NotImplementedException();

    private void SoftDeleteUnsupportedTweak(Tweak tweak) => throw new NotImplementedException();

    // Called from the inspector (17:433, 17:434, 17:438, MainWindow_Tweaks.cs:33); the joins point
    // these calls at RenderTweakInspectorViewAsync and RollbackAllBtn_Click.
    private Task ScanAndRenderAuditCardsAsync() => throw new NotImplementedException();

    private Task RollbackAllOptimizationsAsync() => throw new NotImplementedException();

    private Task ScanAndRenderHealthReportAsync() => throw new NotImplementedException();
}
