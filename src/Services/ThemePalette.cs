/*
 * Holds one named color theme as an immutable record of WPF colors for window and panel gradients,
 * sidebar, borders, accents, text and thumb.
 */
using System.Windows.Media;

namespace planet_tweaks.Services;

/// <summary>
/// As a positional record, two palettes are equal only when Id, Name, Description and every color
/// match.
/// </summary>
public sealed record ThemePalette(
    string Id,
    string Name,
    string Description,
    Color WindowGradientStart,
    Color WindowGradientMid,
    Color WindowGradientEnd,
    Color SidebarColor,
    Color SidebarBorderColor,
    Color PanelGradientStart,
    Color PanelGradientEnd,
    Color CardBorderColor,
    Color WindowBorderColor,
    Color AccentColor,
    Color AccentDarkColor,
    Color AccentBadgeColor,
    Color TextPrimaryColor,
    Color TextSecondaryColor,
    Color MutedColor,
    Color ThumbColor);
