namespace planet_tweaks.Services;

/// <summary>
/// Reads and locks the Windows timer resolution.
/// </summary>
public sealed class TimerResolutionService
{
    public static TimerResolutionService Instance => throw new NotImplementedException();

    public bool IsLocked05ms { get; private set; }

    public double CurrentResolutionMs => throw new NotImplementedException();

    public void Lock05ms() => throw new NotImplementedException();

    public void RestoreStock() => throw new NotImplementedException();
}
