namespace TELNELIN.Core.Setup;

/// <summary>
/// Runs a program with administrator rights, through the system's elevation prompt.
/// </summary>
public interface IElevatedProcessRunner
{
    /// <summary>A null exit code when the prompt was declined and nothing ran.</summary>
    Task<ElevatedRunResult> RunElevatedAsync(string executable, IReadOnlyList<string> arguments, CancellationToken cancellationToken = default);
}
