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

    public static HardwareProfile Detect() => throw new NotImplementedException();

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

    public int CalculatePerformanceScore() => throw new NotImplementedException();
}
