using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// What this PC is (chassis, RAM, GPU, Windows version) and which tweaks suit it.
/// </summary>
public sealed class HardwareProfile
{
    public double TotalRamGb { get; set; }
    public bool IsLaptop { get; set; }
    public bool IsDesktop => throw new NotImplementedException();
    public bool IsNvidiaGpu { get; set; }
    public bool IsWindows11 { get; set; }

    public static HardwareProfile Detect() => throw new NotImplementedException();

    public bool Supports(HardwareRequirement requirement) => throw new NotImplementedException();

    public bool IsTweakSafeAndSupported(string title, string description, HardwareRequirement requirement) => throw new NotImplementedException();

    public int CalculatePerformanceScore() => throw new NotImplementedException();
}
