using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// What this PC is (chassis, RAM, GPU, Windows version) and which tweaks suit it.
/// </summary>
public sealed class HardwareProfile
{
    public double TotalRamGb { get; init; }
    public bool IsLaptop { get; init; }
    public bool IsDesktop { get; init; }
    public bool IsNvidiaGpu { get; init; }
    public bool IsWindows11 { get; init; }

    public static HardwareProfile Detect() => throw new NotImplementedException();

    public bool IsTweakSafeAndSupported(string id, string title, HardwareRequirement requirement) => throw new NotImplementedException();
}
