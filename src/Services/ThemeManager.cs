using System.Windows;
using System.Windows.Media;

namespace planet_tweaks.Services;

/// <summary>
/// The colour themes and the one in use.
/// </summary>
public sealed class ThemeManager
{
    public ThemePalette? CurrentTheme => throw new NotImplementedException();

    public IReadOnlyList<ThemePalette> AvailableThemes => throw new NotImplementedException();

    public bool DisableTransparency { get; private set; }

    public void ApplyTheme(string themeId, ResourceDictionary resources) => throw new NotImplementedException();

    public void SetDisableTransparency(bool disable, ResourceDictionary resources) => throw new NotImplementedException();

    public static Color ShiftColor(Color color, int delta) => throw new NotImplementedException();
}
