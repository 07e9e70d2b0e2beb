using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Reads the PCI devices and switches them between MSI and line-based interrupts.
/// </summary>
public sealed class MsiInterruptService
{
    private const string PciRoot = @"SYSTEM\CurrentControlSet\Enum\PCI";
    private const string MsiKey = @"Device Parameters\Interrupt Management\MessageSignaledInterruptProperties";
    private const string AffinityKey = @"Device Parameters\Interrupt Management\Affinity Policy";

    // GPU, USB host controllers and network adapters carry the input, frame and packet interrupts.
    private static readonly string[] RecommendedClasses = { "Display", "USB", "Net" };

    private readonly IRegistryStore registry;

    public MsiInterruptService(IRegistryStore registry) => this.registry = registry;

    /// <summary>
    /// One device per PCI instance key. The key names are listed through the Windows registry
    /// directly, because the store only reads and writes values.
    /// </summary>
    public List<MsiDevice> ScanDevices()
    {
        var devices = new List<MsiDevice>();
        using var pci = Registry.LocalMachine.OpenSubKey(PciRoot);
        if (pci is null) return devices;
        foreach (var dev in pci.GetSubKeyNames())
        {
            using var devKey = pci.OpenSubKey(dev);
            if (devKey is null) continue;
            foreach (var inst in devKey.GetSubKeyNames())
            {
                string path = $@"{PciRoot}\{dev}\{inst}";
                string deviceClass = registry.Read(RegistryHive.LocalMachine, path, "Class") as string ?? string.Empty;
                string name = registry.Read(RegistryHive.LocalMachine, path, "FriendlyName") as string
                    ?? (registry.Read(RegistryHive.LocalMachine, path, "DeviceDesc") as string)?.Split(';')[^1]
                    ?? dev;
                devices.Add(new MsiDevice
                {
                    Id = $@"{dev}\{inst}",
                    Name = name,
                    DeviceClass = deviceClass,
                    RegistryPath = path,
                    MsiSupported = registry.Read(RegistryHive.LocalMachine, $@"{path}\{MsiKey}", "MSISupported") is int msi && msi == 1,
                    DevicePriority = registry.Read(RegistryHive.LocalMachine, $@"{path}\{AffinityKey}", "DevicePriority") as int? ?? 0,
                    IsRecommended = RecommendedClasses.Contains(deviceClass, StringComparer.OrdinalIgnoreCase)
                });
            }
        }
        return devices;
    }

    /// <summary>
    /// Enabling writes MSISupported=1 and the priority; disabling writes MSISupported=0 and leaves
    /// the priority. The change applies after a restart.
    /// </summary>
    public (bool Success, string Message) SetMsiMode(MsiDevice device, bool enable, int priority)
    {
        try
        {
            registry.Write(RegistryHive.LocalMachine, $@"{device.RegistryPath}\{MsiKey}", "MSISupported", enable ? 1 : 0, RegistryValueKind.DWord);
            if (enable)
                registry.Write(RegistryHive.LocalMachine, $@"{device.RegistryPath}\{AffinityKey}", "DevicePriority", priority, RegistryValueKind.DWord);
            return (true, enable
                ? $"MSI Mode enabled for {device.Name}. Restart to apply."
                : $"{device.Name} returned to line-based interrupts. Restart to apply.");
        }
        catch (Exception ex)
        {
            return (false, $"Could not change {device.Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Enables MSI at high priority (3) on every recommended device; one already set that way is
    /// skipped.
    /// </summary>
    public (int Success, int Skipped) OptimizeAllGamingDevices()
    {
        int success = 0, skipped = 0;
        foreach (var device in ScanDevices().Where(d => d.IsRecommended))
        {
            if (device.MsiSupported && device.DevicePriority == 3) { skipped++; continue; }
            if (SetMsiMode(device, true, 3).Success) success++;
        }
        return (success, skipped);
    }
}
