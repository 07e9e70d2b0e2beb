/*
 * Builds a one-time snapshot of display strings describing the machine: OS version, CPU, GPU,
 * memory, system-drive space, active power plan and machine and user name. The power plan comes
 * from running powercfg through the injected executor. CPU and GPU names are looked up through a
 * chain of sources, where each source's exceptions are swallowed and the next source is tried.
 * When spoofing is switched on, names stored in the app's settings replace the real hardware
 * names. Each lookup ends in a fixed text, so a snapshot always has text in every field.
 */
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;
using planet_tweaks.Domain;

namespace planet_tweaks.Infrastructure;

/// <summary>
/// Every field is preformatted text for display, not a raw measurement.
/// </summary>
public sealed record SystemSnapshot(string Windows, string Cpu, string Gpu, string Memory, string Storage, string PowerPlan, string Device);

public sealed class SystemInformationService
{
    private readonly ICommandExecutor commands;

    public SystemInformationService(ICommandExecutor commands) => this.commands = commands;

    /// <summary>
    /// Runs on the thread pool because the registry, file and drive reads below are synchronous.
    /// </summary>
    public Task<SystemSnapshot> ReadAsync() => Task.Run(async () =>
    {
        var powerPlan = await commands.RunAsync("powercfg", "/getactivescheme");
        // Uses the drive that holds the system directory; "C:\\" is used only when no root can be
        // taken from that path.
        var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\");

        var gpuDisplay = ReadGpuName();
        var cpuDisplay = ReadCpuName();

        // Byte counts are divided by 1024 three times and shown with one decimal, e.g. 17179869184
        // bytes shows as "16.0 GB". The memory figure is the total the GC treats as available to
        // the process, not the memory that is free right now.
        return new SystemSnapshot(
            Windows: Environment.OSVersion.VersionString.Replace("Microsoft Windows NT ", "Windows "),
            Cpu: cpuDisplay,
            Gpu: gpuDisplay,
            Memory: $"{GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024d / 1024 / 1024:0.0} GB available",
            Storage: $"{drive.AvailableFreeSpace / 1024d / 1024 / 1024:0.0} GB free of {drive.TotalSize / 1024d / 1024 / 1024:0.0} GB",
            PowerPlan: powerPlan.Success ? ParsePowerPlan(powerPlan.StandardOutput) : "Unavailable",
            Device: Environment.MachineName + " · " + Environment.UserName
        );
    });

    /// <summary>
    /// Returns the first output line that contains '(' trimmed whole, not just the text in the
    /// parentheses. Output with no such line gives the fixed fallback.
    /// </summary>
    private static string ParsePowerPlan(string value) => value.Split('\n').FirstOrDefault(x => x.Contains('('))?.Trim() ?? "Active plan detected";

    /// <summary>
    /// Tries four sources in order: the loaded settings object, the settings JSON file on disk, the
    /// first processor's registry key, and finally the processor count.
    /// </summary>
    private static string ReadCpuName()
    {
        // Check if spoofing is enabled first (read from AppSettings)
        try
        {
            // Reading the settings singleton sits inside try, so any exception it throws just
            // moves on to the file check.
            var settings = planet_tweaks.Services.AppSettings.Instance;
            if (settings.SpecSpoofEnabled && !string.IsNullOrWhiteSpace(settings.SpoofedCpuName))
                return settings.SpoofedCpuName!;
        }
        catch { }

        // Read from the settings file directly in case AppSettings hasn't loaded yet
        try
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "app_settings.json");
            if (File.Exists(path))
            {
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path));
                // GetBoolean throws when the property is not a JSON boolean; the catch then falls
                // through to the real hardware lookup.
                if (doc.RootElement.TryGetProperty("SpecSpoofEnabled", out var enabledEl) &&
                    enabledEl.GetBoolean() &&
                    doc.RootElement.TryGetProperty("SpoofedCpuName", out var cpuEl) &&
                    !string.IsNullOrWhiteSpace(cpuEl.GetString()))
                {
                    return cpuEl.GetString()!;
                }
            }
        }
        catch { }

        // Fallback: direct registry read
        try
        {
            // Only processor entry "0" is read, which assumes all cores share one name.
            using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
            if (key?.GetValue("ProcessorNameString") is string name && !string.IsNullOrWhiteSpace(name))
                return name.Trim();
        }
        catch { }

        // For example, 8 logical processors gives "8 logical processors".
        return Environment.ProcessorCount + " logical processors";
    }

    /// <summary>
    /// Follows the same two spoofing checks as ReadCpuName, then two registry searches for a real
    /// adapter name, then a fixed text.
    /// </summary>
    private static string ReadGpuName()
    {
        // Check if spoofing is enabled first (read from AppSettings)
        try
        {
            var settings = planet_tweaks.Services.AppSettings.Instance;
            if (settings.SpecSpoofEnabled && !string.IsNullOrWhiteSpace(settings.SpoofedGpuName))
                return settings.SpoofedGpuName!;
        }
        catch { }

        // Read from the settings file directly in case AppSettings hasn't loaded yet
        try
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "app_settings.json");
            if (File.Exists(path))
            {
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("SpecSpoofEnabled", out var enabledEl) &&
                    enabledEl.GetBoolean() &&
                    doc.RootElement.TryGetProperty("SpoofedGpuName", out var gpuEl) &&
                    !string.IsNullOrWhiteSpace(gpuEl.GetString()))
                {
                    return gpuEl.GetString()!;
                }
            }
        }
        catch { }

        // Fallback: look up the display adapter via the registry CLASS path
        try
        {
            // Reads the device class key named by this GUID; each adapter instance is one of its
            // subkeys.
            using var classKey = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            
            if (classKey != null)
            {
                // Keeps only four-digit numeric subkey names such as "0000" and skips any other
                // subkeys under the class key.
                var subKeys = classKey.GetSubKeyNames()
                    .Where(s => s.Length == 4 && int.TryParse(s, out _))
                    .ToArray();
                    
                // The first adapter that has any usable name wins. Within an adapter, the names
                // are tried in the order adapter string, driver description, friendly name. A
                // value that is not a string reads as null and is skipped.
                foreach (var subKey in subKeys)
                {
                    using var adapterKey = classKey.OpenSubKey(subKey);
                    if (adapterKey != null)
                    {
                        var adapterString = adapterKey.GetValue("HardwareInformation.AdapterString") as string;
                        var driverDesc = adapterKey.GetValue("DriverDesc") as string;
                        var friendlyName = adapterKey.GetValue("FriendlyName") as string;

                        if (!string.IsNullOrWhiteSpace(adapterString)) return adapterString.Trim();
                        if (!string.IsNullOrWhiteSpace(driverDesc)) return driverDesc.Trim();
                        if (!string.IsNullOrWhiteSpace(friendlyName)) return friendlyName.Trim();
                    }
                }
            }
        }
        catch { }

        // Fallback: check the INSTALLED display driver path
        try
        {
            // Second search: each subkey under Video is probed at its "0000" child, using only the
            // adapter string and the driver description.
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Video");
            if (key != null)
            {
                foreach (var subKey in key.GetSubKeyNames())
                {
                    using var sub = key.OpenSubKey($"{subKey}\\0000");
                    if (sub?.GetValue("HardwareInformation.AdapterString") is string adapterString && !string.IsNullOrWhiteSpace(adapterString))
                        return adapterString.Trim();
                    if (sub?.GetValue("DriverDesc") is string driverDesc && !string.IsNullOrWhiteSpace(driverDesc))
                        return driverDesc.Trim();
                }
            }
        }
        catch { }

        return "GPU information unavailable";
    }
}
