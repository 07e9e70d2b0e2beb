namespace planet_tweaks.Services;

/// <summary>
/// Names the selectable optimization profiles. The enum declares eleven values, and AllInOne is its
/// default.
/// </summary>
public enum OptimizationProfileType
{
    AllInOne,
    MaxFps,
    LowLatencyInput,
    SnappyWindows,
    NetworkPing,
    PeterbotZeroDelay,
    ClixMaxFps,
    MeroControllerResponse,
    PotatoMaxFps,
    PhantomPurge,
    DeAnimationPurge
}
