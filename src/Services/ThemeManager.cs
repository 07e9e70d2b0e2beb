namespace planet_tweaks.Services;

/// <summary>
/// The colour themes and the one in use.
/// </summary>
public sealed class ThemeManager
{
    public ThemePalette? CurrentTheme => throw new NotImplementedException();
}
