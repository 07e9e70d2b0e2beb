using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace planet_tweaks.Services;

/// <summary>
/// Live CPU, GPU and RAM readings for the Dashboard HUD, refreshed on demand.
/// </summary>
public sealed class HardwareMonitorService
{
    private readonly bool isNvidia;

    /// <summary>
    /// Reads the fixed GPU facts (VRAM, driver) once, then takes a first reading.
    /// </summary>
    public HardwareMonitorService()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, AdapterRAM, DriverVersion FROM Win32_VideoController");
            var controllers = searcher.Get().Cast<ManagementObject>().ToList();
            // The NVIDIA adapter, when there is one, is the one whose temperature nvidia-smi reads.
            var gpu = controllers.FirstOrDefault(c => (c["Name"]?.ToString() ?? "").Contains("NVIDIA", StringComparison.OrdinalIgnoreCase))
                ?? controllers.FirstOrDefault();
            if (gpu != null)
            {
                isNvidia = (gpu["Name"]?.ToString() ?? "").Contains("NVIDIA", StringComparison.OrdinalIgnoreCase);
                GpuVramString = $"{Convert.ToDouble(gpu["AdapterRAM"] ?? 0) / 1024 / 1024 / 1024:0.#} GB";
                GpuDriverVersion = gpu["DriverVersion"]?.ToString() ?? string.Empty;
            }
        }
        catch { }

        Refresh();
    }

    public double RamTotalGb { get; private set; }
    public double RamUsedGb { get; private set; }
    public double CpuUsagePercent { get; private set; }
    public double CpuClockSpeedGhz { get; private set; }
    public double CpuTempCelsius { get; private set; }
    public double GpuTempCelsius { get; private set; }
    public string GpuVramString { get; private set; } = string.Empty;
    public string GpuDriverVersion { get; private set; } = string.Empty;

    /// <summary>
    /// Each source is read in its own try, so a failed read keeps that value's last reading.
    /// </summary>
    public void Refresh()
    {
        try
        {
            var status = new MemoryOptimizerService.MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MemoryOptimizerService.MEMORYSTATUSEX>() };
            if (MemoryOptimizerService.GlobalMemoryStatusEx(ref status))
            {
                RamTotalGb = status.ullTotalPhys / 1024d / 1024 / 1024;
                RamUsedGb = (status.ullTotalPhys - status.ullAvailPhys) / 1024d / 1024 / 1024;
            }
        }
        catch { }

        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT PercentProcessorTime FROM Win32_PerfFormattedData_PerfOS_Processor WHERE Name='_Total'");
            foreach (ManagementObject processor in searcher.Get())
            {
                CpuUsagePercent = Convert.ToDouble(processor["PercentProcessorTime"]);
            }
        }
        catch { }

        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT CurrentClockSpeed FROM Win32_Processor");
            foreach (ManagementObject processor in searcher.Get())
            {
                CpuClockSpeedGhz = Convert.ToDouble(processor["CurrentClockSpeed"]) / 1000.0;
                break;
            }
        }
        catch { }

        try
        {
            // The thermal zone reports tenths of a kelvin and needs admin rights.
            using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature");
            foreach (ManagementObject zone in searcher.Get())
            {
                CpuTempCelsius = Convert.ToDouble(zone["CurrentTemperature"]) / 10.0 - 273.15;
                break;
            }
        }
        catch { }

        try
        {
            GpuTempCelsius = isNvidia ? ReadNvidiaTemperature() ?? GpuTempCelsius : 0;
        }
        catch { }
    }

    private static double? ReadNvidiaTemperature()
    {
        using var process = Process.Start(new ProcessStartInfo("nvidia-smi", "--query-gpu=temperature.gpu --format=csv,noheader,nounits")
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        if (process == null) return null;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit(2000);
        string firstLine = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Trim() ?? "";
        return double.TryParse(firstLine, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double temp) ? temp : null;
    }
}
