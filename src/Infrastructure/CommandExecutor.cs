/*
 * Runs an external program without a shell or window and collects its exit code, standard output
 * and standard error into one CommandResult. The whole run happens on a thread-pool task. Failure
 * to start and cancellation become a result with exit code -1, and any other exception faults the
 * returned task.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using planet_tweaks.Domain;

namespace planet_tweaks.Infrastructure;

public sealed class CommandExecutor : ICommandExecutor
{
    public Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default)
        => Task.Run(async () =>
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();
                // Both streams start reading before the wait, so a child that fills one redirected
                // pipe cannot block while this side waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
                var error = process.StandardError.ReadToEndAsync(cancellationToken);
                await process.WaitForExitAsync(cancellationToken);
                // The reads are awaited only after exit, so the result holds each stream's full
                // text.
                return new CommandResult(process.ExitCode, await output, await error);
            }
            catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or OperationCanceledException)
            {
                // Start failures and cancellation both come back as exit code -1 with the message
                // in the error text instead of throwing; a cancelled child is ended with its tree.
                if (exception is OperationCanceledException)
                {
                    try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
                }
                return new CommandResult(-1, string.Empty, exception.Message);
            }
        }, cancellationToken);
}
