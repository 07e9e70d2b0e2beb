/*
 * Holds one step of a macro sequence: a key name, a display label and a delay in milliseconds.
 */
namespace planet_tweaks.Domain;

public sealed class MacroActionStep
{
    public string Key { get; set; } = "Space";
    public string Label { get; set; } = "Action";
    public int DelayMs { get; set; } = 10;
}
