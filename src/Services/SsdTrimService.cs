using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Applies a profile's SSD cleanup mode (TRIM and retrim).
/// </summary>
public sealed class SsdTrimService
{
    private static readonly Lazy<SsdTrimService> lazy = new(() => new SsdTrimService(new CommandExecutor()));
    public static SsdTrimService Instance => lazy.Value;

    private readonly ICommandExecutor commandExecutor;

    public SsdTrimService(ICommandExecutor commandExecutor)
    {
        this.commandExecutor = commandExecutor;
    }

    /// <summary>
    /// Both modes turn TRIM on; "balanced" then retrims the system drive and "extreme" every
    /// volume. Any other mode runs nothing and returns false.
    /// </summary>
    public bool ApplySettings(string mode)
    {
        string? retrimArguments = mode switch
        {
            "balanced" => $"{SystemDrive} /L",
            "extreme" => "/C /L",
            _ => null
        };
        if (retrimArguments == null) return false;

        commandExecutor.RunAsync("fsutil", "behavior set DisableDeleteNotify 0").GetAwaiter().GetResult();
        commandExecutor.RunAsync("defrag", retrimArguments).GetAwaiter().GetResult();
        return true;
    }

    private static string SystemDrive => Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
}
