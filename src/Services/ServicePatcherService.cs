using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Sets a Windows service's start type and stops it through sc.exe.
/// </summary>
public static class ServicePatcherService
{
    // sc.exe exit code for "The service has not been started."
    private const int ServiceNotActive = 1062;

    public static ICommandExecutor Executor { get; set; } = new CommandExecutor();

    /// <summary>
    /// Start types are the registry Start values: 2 automatic, 3 demand, 4 disabled.
    /// </summary>
    public static async Task SetServiceStartTypeAsync(string serviceName, int startType)
    {
        string start = startType switch
        {
            2 => "auto",
            3 => "demand",
            4 => "disabled",
            _ => throw new ArgumentOutOfRangeException(nameof(startType), startType, "Start type must be 2, 3 or 4.")
        };
        await RunScAsync($"config \"{serviceName}\" start= {start}");
    }

    /// <summary>
    /// A service that is already stopped counts as stopped.
    /// </summary>
    public static Task StopServiceAsync(string serviceName) => RunScAsync($"stop \"{serviceName}\"", ServiceNotActive);

    private static async Task RunScAsync(string arguments, int alsoSuccess = 0)
    {
        var result = await Executor.RunAsync("sc.exe", arguments);
        if (result.ExitCode != 0 && result.ExitCode != alsoSuccess)
            throw new InvalidOperationException($"sc {arguments} failed ({result.ExitCode}): {(result.StandardOutput + " " + result.StandardError).Trim()}");
    }
}
