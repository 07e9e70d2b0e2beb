namespace planet_tweaks.Services;

/// <summary>
/// Seven tiers for sorting tweaks, from Keep and Remove to Gate, AbTest and OptIn.
/// </summary>
public enum TweakTier
{
    Keep,
    Remove,
    Fix,
    Dedupe,
    Gate,
    AbTest,
    OptIn
}
