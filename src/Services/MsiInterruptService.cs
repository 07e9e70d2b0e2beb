using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Reads the PCI devices and switches them between MSI and line-based interrupts.
/// </summary>
public sealed class MsiInterruptService
{
    public MsiInterruptService(IRegistryStore registry) => throw new NotImplementedException();

    public List<MsiDevice> ScanDevices() => throw new NotImplementedException();

    public (bool Success, string Message) SetMsiMode(MsiDevice device, bool enable, int priority) => throw new NotImplementedException();

    public (int Success, int Skipped) OptimizeAllGamingDevices() => throw new NotImplementedException();
}
