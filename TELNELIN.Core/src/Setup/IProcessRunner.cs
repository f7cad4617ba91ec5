/*
 * Holds the outcome of running an external executable; implementers supply only the observer
 * overload, which the short overload calls.
 */
namespace TELNELIN.Core.Setup;

public sealed record ProcessResult(int ExitCode, string StandardOutput, string StandardError)
{
    /// <summary>
    /// Only an exit code of exactly zero counts as success; any other code, negative included, is a
    /// failure.
    /// </summary>
    public bool Succeeded => ExitCode == 0;
}

/// <summary>Optional observation channel for long-running commands such as VCC downloads.</summary>
public sealed record ProcessObserver(Action<string>? OnOutputLine = null, Action<int>? OnStarted = null);

public interface IProcessRunner
{
    Task<ProcessResult> RunAsync(
        string executable,
        IReadOnlyList<string> arguments,
        string? workingDirectory,
        ProcessObserver? observer,
        CancellationToken cancellationToken);

    /// <summary>
    /// Passes a null observer to the full overload.
    /// </summary>
    Task<ProcessResult> RunAsync(
        string executable,
        IReadOnlyList<string> arguments,
        string? workingDirectory = null,
        CancellationToken cancellationToken = default) =>
        this.RunAsync(executable, arguments, workingDirectory, null, cancellationToken);
}
