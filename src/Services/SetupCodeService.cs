using System.Windows;

namespace planet_tweaks.Services;

/// <summary>
/// Exports and imports the shareable PLNT1 setup codes (crosshair, remaps, Snap Tap, macros, theme).
/// </summary>
public static class SetupCodeService
{
    public static string ExportJson(MacroManager macroManager, AppSettings settings, bool crosshair, bool remaps, bool macros, bool theme) => throw new NotImplementedException();

    public static string ExportCode(MacroManager macroManager, AppSettings settings, bool crosshair, bool remaps, bool macros, bool theme) => throw new NotImplementedException();

    public static Task<(bool, string)> ImportAsync(string text, MacroManager macroManager, ThemeManager themeManager, AppSettings settings, ResourceDictionary resources) => throw new NotImplementedException();
}
