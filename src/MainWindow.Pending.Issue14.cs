using System.Windows;
using System.Windows.Controls;

namespace planet_tweaks;

/// <summary>
/// Pending members of the Random hub sub-tabs (issue 14), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private Panel CloseAppsPanel = null!;
    private Panel OpenItemsPanel = null!;

    private string _selectedClipOutputFolder = string.Empty;
    private string _selectedClipResolution = "720p";

    private UIElement CreateRandomSubTile(string icon, string title, string badge, bool active, string description, Func<Task> open) => throw new NotImplementedException();

    private void RenderRandomPreLaunchView() => throw new NotImplementedException();

    private void RenderRandomSensConverterView() => throw new NotImplementedException();

    private void RenderRandomSetupCodesView() => throw new NotImplementedException();

    private void RenderRandomClipCompressorView() => throw new NotImplementedException();

    private StackPanel svToolsScroll() => throw new NotImplementedException();

    private void SaveCustomFfmpegPath(string path) => throw new NotImplementedException();

    private void SelectPreset(string preset) => throw new NotImplementedException();

    private void RunOneClickCompress() => throw new NotImplementedException();

    private void RenderRandomHeadphoneStudioView() => throw new NotImplementedException();

    private sealed partial class SensitivitySyncState
    {
        internal bool syncing;
        internal TextBox dpiBox = null!;
        internal TextBox fnBox = null!;
        internal TextBox valBox = null!;
        internal TextBox cs2Box = null!;
        internal TextBox codBox = null!;
        internal TextBox apexBox = null!;
        internal TextBlock metricsText = null!;
    }
}
