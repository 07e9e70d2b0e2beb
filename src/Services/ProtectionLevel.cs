namespace planet_tweaks.Services;

/// <summary>
/// Four protection levels, ordered here from Locked down to Safe.
/// </summary>
public enum ProtectionLevel
{
    Locked,
    Protected,
    Review,
    Safe
}
