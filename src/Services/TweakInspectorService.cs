using planet_tweaks.Infrastructure;
using planet_tweaks.Models;

namespace planet_tweaks.Services;

/// <summary>
/// Finds the catalogue's live-check values that differ from stock Windows and rolls them back.
/// </summary>
public sealed class TweakInspectorService
{
    public TweakInspectorService(IRegistryStore registry, ICommandExecutor commands)
    {
        throw new NotImplementedException();
    }

    public static TweakInspectorService Instance { get; set; } = null!;

    public Task<TweakInspectionReport> ScanAppliedTweaksAsync(TweakManager tweakManager) => throw new NotImplementedException();

    public static Task<bool> RollbackTweakAsync(DetectedTweak tweak) => throw new NotImplementedException();

    public static Task<int> RollbackAllAppliedTweaksAsync(IEnumerable<DetectedTweak> tweaks) => throw new NotImplementedException();
}
