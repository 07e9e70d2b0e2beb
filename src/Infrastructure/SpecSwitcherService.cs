using Microsoft.Win32;
using planet_tweaks.Services;

namespace planet_tweaks.Infrastructure;

/// <summary>
/// Writes spoofed CPU/GPU/maker/model names into the HKLM values Windows reports, and restores the originals.
/// </summary>
public sealed class SpecSwitcherService
{
    // The same places SystemInformationService falls back to when no spoof is set.
    private const string CpuKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
    private const string GpuKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000";
    private const string SystemInfoKey = @"SYSTEM\CurrentControlSet\Control\SystemInformation";

    private readonly IRegistryStore registry;

    public SpecSwitcherService(IRegistryStore registry) => this.registry = registry;

    /// <summary>
    /// The values as Windows reports them now; a missing value reads as blank (or 0 MHz).
    /// </summary>
    public SpecValues ReadLive() => new(
        ReadString(CpuKey, "ProcessorNameString"),
        registry.Read(RegistryHive.LocalMachine, CpuKey, "~MHz") is int mhz ? mhz : 0,
        ReadString(GpuKey, "DriverDesc"),
        ReadString(SystemInfoKey, "SystemManufacturer"),
        ReadString(SystemInfoKey, "SystemProductName"));

    /// <summary>
    /// Captures the originals once (before the first write), then writes every non-blank spoofed value.
    /// </summary>
    public void Apply(AppSettings settings)
    {
        var live = ReadLive();
        if (string.IsNullOrWhiteSpace(settings.OriginalCpuName)) settings.OriginalCpuName = live.CpuName;
        if (settings.OriginalCpuMhz == 0) settings.OriginalCpuMhz = live.CpuMhz;
        if (string.IsNullOrWhiteSpace(settings.OriginalGpuName)) settings.OriginalGpuName = live.GpuName;
        if (string.IsNullOrWhiteSpace(settings.OriginalManufacturer)) settings.OriginalManufacturer = live.Manufacturer;
        if (string.IsNullOrWhiteSpace(settings.OriginalModel)) settings.OriginalModel = live.Model;

        Write(settings.SpoofedCpuName, settings.SpoofedCpuMhz, settings.SpoofedGpuName, settings.SpoofedManufacturer, settings.SpoofedModel);
        settings.SpecSpoofEnabled = true;
    }

    /// <summary>
    /// Writes the captured originals back; blank ones are left as they are.
    /// </summary>
    public void Restore(AppSettings settings)
    {
        Write(settings.OriginalCpuName, settings.OriginalCpuMhz, settings.OriginalGpuName, settings.OriginalManufacturer, settings.OriginalModel);
        settings.SpecSpoofEnabled = false;
    }

    /// <summary>
    /// Windows rebuilds the CPU key under HARDWARE at every boot, so an active spoof is written again at start.
    /// </summary>
    public void ReapplyOnStartup(AppSettings settings)
    {
        if (settings.SpecSpoofEnabled && settings.AutoReapplySpecsOnStartup) Apply(settings);
    }

    private void Write(string cpuName, int cpuMhz, string gpuName, string manufacturer, string model)
    {
        WriteString(CpuKey, "ProcessorNameString", cpuName);
        if (cpuMhz > 0) registry.Write(RegistryHive.LocalMachine, CpuKey, "~MHz", cpuMhz, RegistryValueKind.DWord);
        WriteString(GpuKey, "DriverDesc", gpuName);
        WriteString(SystemInfoKey, "SystemManufacturer", manufacturer);
        WriteString(SystemInfoKey, "SystemProductName", model);
    }

    private void WriteString(string path, string name, string value)
    {
        if (!string.IsNullOrWhiteSpace(value)) registry.Write(RegistryHive.LocalMachine, path, name, value, RegistryValueKind.String);
    }

    private string ReadString(string path, string name)
        => (registry.Read(RegistryHive.LocalMachine, path, name) as string)?.Trim() ?? string.Empty;
}
