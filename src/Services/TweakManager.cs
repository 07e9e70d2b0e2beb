using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// The tweak catalogue and the engine that applies, reverts and inspects its entries.
/// </summary>
public sealed class TweakManager
{
    public IReadOnlyList<Tweak> Tweaks => throw new NotImplementedException();
    public IReadOnlyList<TweakDefinition> Definitions => throw new NotImplementedException();

    public (List<string>, List<string>) GetLiveAppliedTweakDetails() => throw new NotImplementedException();

    public Task<OperationResult> Apply(Tweak tweak, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<OperationResult> ApplyAsync(TweakDefinition definition) => throw new NotImplementedException();
}
