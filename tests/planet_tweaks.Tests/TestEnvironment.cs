using System.Runtime.CompilerServices;
using Xunit;

namespace planet_tweaks.Tests;

/// <summary>
/// Points %LOCALAPPDATA% (XDG_DATA_HOME on Linux) at a fresh temporary folder before any test
/// runs, so the settings paths, fixed on first use, never reach the real profile.
/// </summary>
internal static class TestEnvironment
{
    public static string DataHome { get; private set; } = string.Empty;

    [ModuleInitializer]
    internal static void Initialize()
    {
        DataHome = Path.Combine(Path.GetTempPath(), "planet_tweaks_tests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }

    public static string AppFolder => Path.Combine(DataHome, "PlanetTweaks");
}

/// <summary>
/// Test classes that read or write AppSettings.Instance or the data folder run one at a time.
/// </summary>
[CollectionDefinition("AppData", DisableParallelization = true)]
public class AppDataCollection
{
}
