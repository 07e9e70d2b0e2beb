/*
 * Carries an audio device's id, name and default flag; ToString stars and labels the default
 * device.
 */
namespace planet_tweaks.Services;

public class AudioDeviceInfo
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool IsDefault { get; set; }

    public override string ToString() => IsDefault ? $"★ {Name} (Current Default)" : Name;
}
