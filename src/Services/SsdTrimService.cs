using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's SSD cleanup mode (TRIM and retrim).
/// </summary>
public sealed class SsdTrimService
{
    public static SsdTrimService Instance => throw new NotImplementedException();

    public SsdTrimService(ICommandExecutor commandExecutor)
    {
        throw new NotImplementedException();
    }

    public bool ApplySettings(string mode) => throw new NotImplementedException();
}
