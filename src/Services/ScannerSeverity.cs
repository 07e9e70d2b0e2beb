namespace planet_tweaks.Services;

/// <summary>
/// Says how a scanner finding is handled: fixed automatically, asked about, or only reported.
/// </summary>
public enum ScannerSeverity
{
    AutoFix,
    Ask,
    ReportOnly
}
