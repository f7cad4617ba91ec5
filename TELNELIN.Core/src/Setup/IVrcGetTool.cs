namespace TELNELIN.Core.Setup;

/// <summary>
/// Finds, installs and runs vrc-get.
/// </summary>
public interface IVrcGetTool
{
    /// <summary>The vrc-get to run, or null when there is none; never downloads.</summary>
    string? Resolve();

    /// <summary>Puts vrc-get in place when <see cref="Resolve"/> finds none.</summary>
    Task EnsureInstalledAsync(CancellationToken cancellationToken = default);

    /// <summary>Installs each package into the project at the version given.</summary>
    Task InstallPackagesAsync(string projectPath, IReadOnlyDictionary<string, string> packages, CancellationToken cancellationToken = default);

    /// <summary>Fetches every package the project declares but does not hold.</summary>
    Task ResolveAsync(string projectPath, CancellationToken cancellationToken = default);
}
