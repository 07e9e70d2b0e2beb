using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Builds the Ultimate Pro Tweak packs from the catalogue and applies or reverts them.
/// </summary>
public sealed class UltraProTweaksService
{
    public UltraProProfile GenerateProfile(TweakManager tweakManager, SystemSnapshot snapshot, HardwareProfile hardware, OptimizationProfileType profileType) => throw new NotImplementedException();

    public Task<UltraProResult> ApplyProfileAsync(UltraProProfile profile, TweakManager tweakManager, SystemRestoreService systemRestore, IProgress<(int idx, int total, string task)> progress, CancellationToken cancellationToken) => throw new NotImplementedException();

    public Task<UltraProResult> RevertProfileAsync(UltraProProfile profile, TweakManager tweakManager, IProgress<(int idx, int total, string task)> progress, CancellationToken cancellationToken) => throw new NotImplementedException();
}
