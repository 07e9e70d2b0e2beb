using System.Windows;
using System.Windows.Media;

namespace planet_tweaks.Services;

/// <summary>
/// The colour themes and the one in use. ApplyTheme writes the theme brushes into a resource
/// dictionary, which the XAML reads as DynamicResource, so the whole window recolours at once.
/// </summary>
public sealed class ThemeManager
{
    private static readonly IReadOnlyList<ThemePalette> Palettes = new[]
    {
        Palette("mocha", "Catppuccin Mocha", "Soft pastel lavender on deep mocha. The default.",
            "#1E1E2E", "#181825", "#11111B", "#181825", "#313244", "#1E1E2E", "#24273A", "#313244", "#45475A",
            "#89B4FA", "#212436", "#2B3A55", "#CDD6F4", "#A6ADC8", "#6C7086", "#585B70"),
        Palette("cyber", "Cyber Cyan", "Neon cyan accents on a midnight navy canvas.",
            "#0B1220", "#0A0F1A", "#060A12", "#0A101C", "#1B2A40", "#0F1828", "#0C1422", "#1E3048", "#24405E",
            "#22D3EE", "#0E2A33", "#123845", "#E2F3FA", "#94B8C8", "#5B7386", "#2E4A60"),
        Palette("crimson", "Crimson Esports", "Aggressive red highlights on carbon black.",
            "#16090C", "#110709", "#0A0405", "#120809", "#3A1419", "#1A0B0E", "#140809", "#3C1A1F", "#4E1D24",
            "#F43F5E", "#2A0F14", "#3B121A", "#FBE4E8", "#C9A0A8", "#86606A", "#5A2A33"),
        Palette("emerald", "Emerald Matrix", "Calm green signal on dark forest glass.",
            "#0A1510", "#08110D", "#050B08", "#09130E", "#1A3326", "#0D1C15", "#0A1711", "#1D3A2C", "#23493A",
            "#34D399", "#0F2A1F", "#123828", "#E3F7EE", "#9CC8B4", "#5E8676", "#2C5A46"),
        Palette("amethyst", "Amethyst Nova", "Violet glow for the Planet Nova look.",
            "#140D22", "#100A1C", "#0A0612", "#110B1D", "#2E2247", "#1A1229", "#150F22", "#33264F", "#3F2E60",
            "#A78BFA", "#221938", "#2D2150", "#EDE7FB", "#B6A8D6", "#7A6C9A", "#4A3C6E"),
        Palette("gold", "Solar Gold", "Warm amber accents on obsidian.",
            "#17130A", "#120F08", "#0B0905", "#13100A", "#3A301A", "#1C170D", "#16120A", "#3D321C", "#4D3F22",
            "#F59E0B", "#2B2210", "#3A2E12", "#FAF1DE", "#CDBB98", "#8A7A5C", "#5C4C2C")
    };

    private ThemePalette currentTheme = Palettes[0];

    /// <summary>The palette last applied; mocha until a theme is applied.</summary>
    public ThemePalette CurrentTheme => currentTheme;

    public IReadOnlyList<ThemePalette> AvailableThemes => Palettes;

    /// <summary>Solid mode: opaque single colours in place of gradients. Kept for this session only.</summary>
    public bool DisableTransparency { get; private set; }

    /// <summary>
    /// Applies the palette with this id (mocha when the id is unknown), with the saved custom accent
    /// and background colours laid over it, and remembers the id in the settings.
    /// </summary>
    public void ApplyTheme(string themeId, ResourceDictionary resources)
    {
        currentTheme = Palettes.FirstOrDefault(p => p.Id.Equals(themeId, StringComparison.OrdinalIgnoreCase)) ?? Palettes[0];
        var settings = AppSettings.Instance;
        var p = currentTheme;
        if (TryParseColor(settings.CustomAccentColor, out var accent))
        {
            p = p with
            {
                AccentColor = accent,
                AccentBadgeColor = Blend(accent, p.PanelGradientStart, 0.25),
                AccentDarkColor = Blend(accent, p.PanelGradientStart, 0.12)
            };
        }
        if (TryParseColor(settings.CustomBackgroundColor, out var background))
        {
            // The same shifts as the studio preview: borders are the background lifted by 30.
            p = p with
            {
                WindowGradientStart = background,
                WindowGradientMid = ShiftColor(background, -6),
                WindowGradientEnd = ShiftColor(background, -12),
                SidebarColor = ShiftColor(background, -6),
                SidebarBorderColor = ShiftColor(background, 30),
                PanelGradientStart = ShiftColor(background, 8),
                PanelGradientEnd = ShiftColor(background, 2),
                CardBorderColor = ShiftColor(background, 30),
                WindowBorderColor = ShiftColor(background, 40)
            };
        }

        resources["AccentBrush"] = Solid(p.AccentColor);
        resources["AccentBadgeBrush"] = Solid(p.AccentBadgeColor);
        resources["AccentPanelBrush"] = Solid(p.AccentDarkColor);
        resources["SidebarBrush"] = Solid(p.SidebarColor);
        resources["SidebarBorderBrush"] = Solid(p.SidebarBorderColor);
        resources["PanelBrush"] = DisableTransparency ? Solid(p.PanelGradientStart) : Gradient(p.PanelGradientStart, p.PanelGradientEnd);
        resources["CardBorderBrush"] = Solid(p.CardBorderColor);
        resources["WindowBackgroundBrush"] = DisableTransparency ? Solid(p.WindowGradientMid) : Gradient(p.WindowGradientStart, p.WindowGradientMid, p.WindowGradientEnd);
        resources["WindowBorderBrush"] = Solid(p.WindowBorderColor);
        resources["TextPrimaryBrush"] = Solid(p.TextPrimaryColor);
        resources["TextBrush"] = Solid(p.TextPrimaryColor);
        resources["TextSecondaryBrush"] = Solid(p.TextSecondaryColor);
        resources["MutedBrush"] = Solid(p.MutedColor);

        if (settings.SelectedThemeId != currentTheme.Id)
        {
            settings.SelectedThemeId = currentTheme.Id;
            settings.Save();
        }
    }

    public void SetDisableTransparency(bool disable, ResourceDictionary resources)
    {
        DisableTransparency = disable;
        ApplyTheme(currentTheme.Id, resources);
    }

    /// <summary>Adds delta to each RGB channel, clamped to 0-255; alpha is kept.</summary>
    public static Color ShiftColor(Color color, int delta) => Color.FromArgb(
        color.A,
        (byte)Math.Clamp(color.R + delta, 0, 255),
        (byte)Math.Clamp(color.G + delta, 0, 255),
        (byte)Math.Clamp(color.B + delta, 0, 255));

    private Brush Solid(Color color)
    {
        // Solid mode drops any alpha, so the compositor has nothing to blend.
        var brush = new SolidColorBrush(DisableTransparency ? Color.FromRgb(color.R, color.G, color.B) : color);
        brush.Freeze();
        return brush;
    }

    private static Brush Gradient(params Color[] stops)
    {
        var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
        for (int i = 0; i < stops.Length; i++) brush.GradientStops.Add(new GradientStop(stops[i], i / (double)(stops.Length - 1)));
        brush.Freeze();
        return brush;
    }

    private static Color Blend(Color top, Color bottom, double amount) => Color.FromRgb(
        (byte)(top.R * amount + bottom.R * (1 - amount)),
        (byte)(top.G * amount + bottom.G * (1 - amount)),
        (byte)(top.B * amount + bottom.B * (1 - amount)));

    internal static bool TryParseColor(string? text, out Color color)
    {
        color = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        try
        {
            color = (Color)ColorConverter.ConvertFromString(text.Trim());
            return true;
        }
        catch
        {
            // An unreadable custom colour leaves the palette's own colour in place.
            return false;
        }
    }

    private static ThemePalette Palette(string id, string name, string description, params string[] hex)
    {
        var c = hex.Select(h => (Color)ColorConverter.ConvertFromString(h)).ToArray();
        return new ThemePalette(id, name, description, c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9], c[10], c[11], c[12], c[13], c[14], c[15]);
    }
}
