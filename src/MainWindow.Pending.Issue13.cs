namespace planet_tweaks;

/// <summary>
/// Pending members of the Debloat page (issue 13), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private static readonly IReadOnlyList<DebloatAppModel> CuratedDebloatApps = Array.Empty<DebloatAppModel>();

    private static readonly IReadOnlyList<StartMenuDebloatItem> StartMenuBloatCatalog = Array.Empty<StartMenuDebloatItem>();

    private static DateTime _lastPackageScanTime;

    private void MarkInstalledPackagesCacheDirty() => throw new NotImplementedException();

    private Task NavigateDebloatTabFadeAsync() => throw new NotImplementedException();

    private Task StartBloatPurgeOrchestratorAsync(IEnumerable<string>? packagePatterns = null) => throw new NotImplementedException();

    private static bool IsChromeDebloated() => throw new NotImplementedException();

    private static bool IsEdgeDebloated() => throw new NotImplementedException();

    private static Task ApplyEdgeDebloatAsync(bool enable) => throw new NotImplementedException();

    private Task RunBrowserDebloatAsync(string browser) => throw new NotImplementedException();

    private Task UninstallAppxPackageAsync(string packageName, string displayName) => throw new NotImplementedException();
}
