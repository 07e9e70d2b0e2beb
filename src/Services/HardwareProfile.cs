using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// What this PC is (chassis, RAM, GPU, Windows version) and which tweaks suit it.
/// </summary>
public sealed class HardwareProfile
{
    public double TotalRamGb { get; set; }
    public bool IsLaptop { get; set; }
    public bool IsDesktop => !IsLaptop;
    public bool IsNvidiaGpu { get; set; }
    public bool IsWindows11 { get; set; }

    /// <summary>
    /// Reads this PC's facts. RAM and the Windows build need no WMI; a WMI failure leaves the
    /// chassis and GPU at their defaults (desktop, no NVIDIA).
    /// </summary>
    public static HardwareProfile Detect()
    {
        var profile = new HardwareProfile
        {
            TotalRamGb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024d / 1024 / 1024,
            IsWindows11 = OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000)
        };

        try
        {
            using var battery = new System.Management.ManagementObjectSearcher("SELECT Name FROM Win32_Battery");
            bool hasBattery = battery.Get().Count > 0;
            // Chassis types 8-10, 14, 31 and 32: portable, laptop, notebook, sub-notebook,
            // convertible and detachable.
            using var enclosure = new System.Management.ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure");
            bool portableChassis = enclosure.Get().Cast<System.Management.ManagementObject>()
                .SelectMany(o => o["ChassisTypes"] as ushort[] ?? Array.Empty<ushort>())
                .Any(t => t is 8 or 9 or 10 or 14 or 31 or 32);
            profile.IsLaptop = hasBattery || portableChassis;
        }
        catch { }

        try
        {
            using var video = new System.Management.ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
            profile.IsNvidiaGpu = video.Get().Cast<System.Management.ManagementObject>()
                .Any(o => (o["Name"]?.ToString() ?? "").Contains("NVIDIA", StringComparison.OrdinalIgnoreCase));
        }
        catch { }

        return profile;
    }

    public bool Supports(HardwareRequirement requirement) => requirement switch
    {
        HardwareRequirement.Desktop => IsDesktop,
        HardwareRequirement.Laptop => IsLaptop,
        _ => true
    };

    /// <summary>
    /// False for a chassis mismatch, kernel paging below 15 GB of RAM, an NVIDIA tweak without an
    /// NVIDIA GPU and a Windows 11 tweak on older Windows: the cases ProfileManagerService explains
    /// in GetHardwareIncompatibilityReason.
    /// </summary>
    public bool IsTweakSafeAndSupported(string title, string description, HardwareRequirement requirement)
    {
        if (!Supports(requirement)) return false;
        if (title.Contains("Disable Kernel Paging", StringComparison.OrdinalIgnoreCase) && TotalRamGb < 15) return false;
        if (title.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase) && !IsNvidiaGpu) return false;
        if (title.Contains("Windows 11", StringComparison.OrdinalIgnoreCase) && !IsWindows11) return false;
        return true;
    }

    /// <summary>
    /// A base of 40 plus RAM, chassis, Windows and GPU points, capped at 100.
    /// </summary>
    public int CalculatePerformanceScore()
    {
        int score = 40;
        score += TotalRamGb >= 32 ? 25 : TotalRamGb >= 16 ? 18 : TotalRamGb >= 8 ? 10 : 4;
        if (!IsLaptop) score += 15;
        if (IsWindows11) score += 10;
        if (IsNvidiaGpu) score += 10;
        return Math.Min(100, score);
    }
}
