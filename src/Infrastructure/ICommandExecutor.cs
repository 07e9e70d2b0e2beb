/*
 * Abstracts running an external program with an argument string asynchronously, yielding a
 * CommandResult, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using planet_tweaks.Domain;

namespace planet_tweaks.Infrastructure;

public interface ICommandExecutor
{
    Task<CommandResult> RunAsync(string fileName, string arguments, CancellationToken cancellationToken = default);
}
