using System.Windows;
using System.Windows.Input;

namespace planet_tweaks;

/// <summary>
/// Pending members of Workspace Studio, Customize Tabs and the Deleted Tabs vault (issue 17), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private string _currentStudioMode = "tabs";

    private byte _customColorR;
    private byte _customColorG;
    private byte _customColorB;
    private byte _customBgColorR;
    private byte _customBgColorG;
    private byte _customBgColorB;

    private void RenderStudioColorMixer() => throw new NotImplementedException();

    internal void ApplyCustomStudioColors() => throw new NotImplementedException();

    private Task RenderStudioTabBuilderAsync() => throw new NotImplementedException();

    private void RenderStudioThemePresets() => throw new NotImplementedException();

    private Task RenderCustomizeTabsAsync() => throw new NotImplementedException();

    private Task HideSidebarTabAsync(string tab) => throw new NotImplementedException();

    private Task RestoreAllSidebarTabsAsync() => throw new NotImplementedException();

    private Task RestoreSidebarTabAsync(string tab) => throw new NotImplementedException();

    private UIElement CreatePreLaunchVaultSection() => throw new NotImplementedException();

    private void CheckAndInjectHiddenTabBanner(string rawCategory, string category) => throw new NotImplementedException();
}
