using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace planet_tweaks;

/// <summary>
/// Mouse cursor switching: a single custom file or a whole Windows cursor scheme.
/// </summary>
public partial class MainWindow : Window
{
    private const string CursorsKey = @"Control Panel\Cursors";
    private TextBlock cursorStatusText = new();

    /// <summary>
    /// The cursor roles of a Windows scheme, in the order the scheme lists their files.
    /// </summary>
    private static readonly string[] CursorRoles =
    {
        "Arrow", "Help", "AppStarting", "Wait", "Crosshair", "IBeam", "NWPen", "No", "SizeNS", "SizeWE",
        "SizeNWSE", "SizeNESW", "SizeAll", "UpArrow", "Hand", "Pin", "Person"
    };

    private void ApplyCustomCursorFile(string path)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(CursorsKey))
        {
            key.SetValue("Arrow", path, RegistryValueKind.ExpandString);
        }
        ReloadSystemCursors();
    }

    /// <summary>
    /// Writes each role's file from the named scheme (the user's schemes first, then the system's)
    /// and reloads the cursors; an unknown name changes nothing.
    /// </summary>
    private void ApplyMouseCursorScheme(string schemeKey)
    {
        string? files = Registry.CurrentUser.OpenSubKey(CursorsKey + @"\Schemes")?.GetValue(schemeKey) as string
            ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Control Panel\Cursors\Schemes")?.GetValue(schemeKey) as string;
        if (files is null) return;
        using (var key = Registry.CurrentUser.CreateSubKey(CursorsKey))
        {
            foreach (var (role, file) in CursorRoles.Zip(files.Split(',')))
            {
                key.SetValue(role, file, RegistryValueKind.ExpandString);
            }
            key.SetValue(string.Empty, schemeKey);
        }
        ReloadSystemCursors();
    }

    private static void ReloadSystemCursors() => SystemParametersInfo(SPI_SETCURSORS, 0, 0, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
}
