using System;

namespace planet_tweaks.Domain;

/// <summary>
/// Represents a user-defined crosshair configuration preset.
/// </summary>
public sealed class CrosshairPreset
{
    /// <summary>
    /// Each new preset gets a fresh GUID; deserialized presets keep their stored Id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = "Custom Reticle";
    public CrosshairConfig Config { get; set; } = new();
}
