using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// The tweak catalogue and the engine that applies, reverts and inspects its entries.
/// </summary>
public sealed class TweakManager
{
    public TweakManager(IRegistryStore registry, ICommandExecutor commands, HardwareProfile hardware)
    {
        throw new NotImplementedException();
    }

    public IReadOnlyList<Tweak> Tweaks => throw new NotImplementedException();
    public IReadOnlyList<TweakDefinition> Definitions => throw new NotImplementedException();

    public Task<TweakState> CheckStatus(Tweak tweak) => throw new NotImplementedException();

    public Task<TweakState> DetectAsync(TweakDefinition definition) => throw new NotImplementedException();

    public int CountLiveAppliedTweaks() => throw new NotImplementedException();

    public (List<string> Ids, List<string> Titles) GetLiveAppliedTweakDetails() => throw new NotImplementedException();

    public Task<OperationResult> Apply(Tweak tweak, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<OperationResult> Revert(Tweak tweak, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    /// <summary>Temporary: the callers are to be pointed at Revert, the one body.</summary>
    public Task<OperationResult> Undo(Tweak tweak) => throw new NotImplementedException();

    public Task<OperationResult> Apply(TweakDefinition definition, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<OperationResult> ApplyAsync(TweakDefinition definition) => throw new NotImplementedException();

    public Task<OperationResult> RestoreAsync(TweakDefinition definition, TweakState state) => throw new NotImplementedException();
}
