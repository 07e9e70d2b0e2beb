namespace planet_tweaks.Infrastructure;

/// <summary>
/// The hardware names and CPU clock Windows currently reports.
/// </summary>
public sealed record SpecValues(string CpuName, int CpuMhz, string GpuName, string Manufacturer, string Model);
