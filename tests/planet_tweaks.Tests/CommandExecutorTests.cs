/*
 * Checks that CommandExecutor turns a missing program into a failed result instead of an
 * exception, and returns a real program's output.
 */
using planet_tweaks.Infrastructure;
using Xunit;

namespace planet_tweaks.Tests;

public class CommandExecutorTests
{
    [Fact]
    public async Task UnknownProgramGivesMinusOneWithTheMessage()
    {
        // A missing program yields exit code -1 with a non-empty error message.
        var result = await new CommandExecutor().RunAsync("planet-tweaks-no-such-program", "");

        Assert.Equal(-1, result.ExitCode);
        Assert.False(result.Success);
        Assert.False(string.IsNullOrWhiteSpace(result.StandardError));
    }

    [Fact]
    public async Task RunningProgramReturnsItsOutput()
    {
        // This relies on the dotnet command being on PATH, which holds wherever the tests
        // themselves run.
        var result = await new CommandExecutor().RunAsync("dotnet", "--version");

        Assert.True(result.Success);
        Assert.False(string.IsNullOrWhiteSpace(result.StandardOutput));
    }
}
