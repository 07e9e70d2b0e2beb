using System.Runtime.InteropServices;

namespace planet_tweaks.Services;

/// <summary>
/// Reads and locks the Windows timer resolution.
/// </summary>
public sealed class TimerResolutionService
{
    // 0.5 ms in the 100 ns units the ntdll timer calls use.
    private const uint HalfMillisecond = 5000;

    public static TimerResolutionService Instance { get; } = new();

    public bool IsLocked05ms { get; private set; }

    /// <summary>
    /// The current system timer resolution in ms; 15.625 (the stock tick) when ntdll cannot be
    /// asked, as off Windows.
    /// </summary>
    public double CurrentResolutionMs
    {
        get
        {
            try
            {
                if (NtQueryTimerResolution(out _, out _, out uint current) == 0)
                {
                    return current / 10000.0;
                }
            }
            catch { }
            return 15.625;
        }
    }

    public void Lock05ms()
    {
        try
        {
            if (NtSetTimerResolution(HalfMillisecond, true, out _) == 0)
            {
                IsLocked05ms = true;
            }
        }
        catch { }
    }

    public void RestoreStock()
    {
        try
        {
            NtSetTimerResolution(HalfMillisecond, false, out _);
        }
        catch { }
        IsLocked05ms = false;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryTimerResolution(out uint minimumResolution, out uint maximumResolution, out uint currentResolution);

    [DllImport("ntdll.dll")]
    private static extern int NtSetTimerResolution(uint desiredResolution, [MarshalAs(UnmanagedType.U1)] bool setResolution, out uint currentResolution);
}
