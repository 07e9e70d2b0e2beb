namespace planet_tweaks.Services;

/// <summary>
/// Live CPU, GPU and RAM readings for the Dashboard HUD, refreshed on demand.
/// </summary>
public sealed class HardwareMonitorService
{
    public HardwareMonitorService()
    {
        throw new NotImplementedException();
    }

    public double RamTotalGb { get; private set; }
    public double RamUsedGb { get; private set; }
    public double CpuUsagePercent { get; private set; }
    public double CpuClockSpeedGhz { get; private set; }
    public double CpuTempCelsius { get; private set; }
    public double GpuTempCelsius { get; private set; }
    public string GpuVramString { get; private set; } = string.Empty;
    public string GpuDriverVersion { get; private set; } = string.Empty;

    public void Refresh() => throw new NotImplementedException();
}
