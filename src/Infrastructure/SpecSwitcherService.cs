using planet_tweaks.Services;

namespace planet_tweaks.Infrastructure;

/// <summary>
/// Writes spoofed CPU/GPU/maker/model names into the HKLM values Windows reports, and restores the originals.
/// </summary>
public sealed class SpecSwitcherService
{
    public SpecSwitcherService(IRegistryStore registry)
    {
        throw new NotImplementedException();
    }

    public SpecValues ReadLive() => throw new NotImplementedException();

    public void Apply(AppSettings s) => throw new NotImplementedException();

    public void Restore(AppSettings s) => throw new NotImplementedException();

    public void ReapplyOnStartup(AppSettings s) => throw new NotImplementedException();
}
