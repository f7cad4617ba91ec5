/*
 * Launches an executable through the shell with the runas verb, so Windows shows the administrator
 * prompt, and waits for it to exit. It returns the exit code with two timings: how long the start
 * call took, which covers the prompt, and how long the process then ran. Declining the prompt
 * surfaces as ElevationDeclinedException, which is an OperationCanceledException.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace TELNELIN.Core.Setup;

public sealed record ElevatedRunResult(int? ExitCode, long UacWaitMs, long RunMs);

public sealed class ElevationDeclinedException(System.Exception inner) : OperationCanceledException("the administrator prompt was declined", inner);

/// <summary>
/// Real elevation: ShellExecute runas. Declining the prompt is its own outcome.
/// </summary>
public sealed class ElevatedProcessRunner : IElevatedProcessRunner
{
    public async Task<ElevatedRunResult> RunElevatedAsync(string executable, IReadOnlyList<string> arguments, CancellationToken cancellationToken = default)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = executable, UseShellExecute = true, Verb = "runas"
        };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        try
        {
            var requested = Stopwatch.GetTimestamp();
            using var process = Process.Start(startInfo);
            // The start call returns only once the prompt has been answered, so this span is
            // counted as the prompt wait rather than as run time.
            var uacWaitMs = (long)Stopwatch.GetElapsedTime(requested).TotalMilliseconds;
            if (process is null)
            {
                // If no process object comes back, the result has no exit code and a run time of
                // zero.
                return new ElevatedRunResult(null, uacWaitMs, 0);
            }

            var running = Stopwatch.GetTimestamp();
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            return new ElevatedRunResult(process.ExitCode, uacWaitMs, (long)Stopwatch.GetElapsedTime(running).TotalMilliseconds);
        }
        catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == ErrorCancelled)
        {
            throw new ElevationDeclinedException(e);
        }
    }

    /// <summary>
    /// The Win32 error code matched above to tell a declined prompt apart from other start
    /// failures.
    /// </summary>
    private const int ErrorCancelled = 1223;
}
