/*
 * Declares the status, risk level and hardware requirement values used to classify tweaks.
 */
namespace planet_tweaks.Domain;

public enum TweakStatus
{
    Unknown,
    Enabled,
    Disabled,
    Partial,
    Error,
    NotImplemented
}

public enum RiskLevel
{
    Safe,
    Low,
    Medium,
    High,
    Experimental
}

public enum HardwareRequirement
{
    Any,
    Desktop,
    Laptop
}
