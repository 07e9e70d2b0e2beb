namespace planet_tweaks.Services;

/// <summary>
/// Tells which catalogue titles get the "NEW" badge on their tweak cards.
/// </summary>
public static class NewFeatureBadgeService
{
    public static bool IsTweakNew(string title) => throw new NotImplementedException();
}
