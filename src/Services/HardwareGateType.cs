/*
 * Lists hardware conditions that can gate where something applies, with None meaning no gate.
 */
namespace planet_tweaks.Services;

public enum HardwareGateType
{
    None,
    DesktopOnly,
    SupportedGpuOnly,
    HddLessOnly,
    NoBluetoothOnly,
    NoXboxOnly
}
