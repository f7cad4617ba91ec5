namespace TELNELIN.Core.Setup;

/// <summary>
/// Checks a Unity project against the known-good pins.
/// </summary>
public interface IProjectDoctor
{
    /// <summary>The file checks alone; never talks to the editor.</summary>
    ProjectDiagnosis Diagnose(string projectPath);

    /// <summary>The file checks, plus the editor's compile errors when its bridge serves this project.</summary>
    Task<ProjectDiagnosis> DiagnoseAsync(string projectPath, CancellationToken cancellationToken = default);

    /// <summary>Removes an embedded package the doctor flagged as unresolved; false for any other id.</summary>
    bool RemoveEmbeddedPackage(string projectPath, string packageId);

    /// <summary>Which of <paramref name="packages"/> the project does not hold at the version given.</summary>
    IReadOnlyDictionary<string, string> MissingPackages(string projectPath, IReadOnlyDictionary<string, string> packages);

    /// <summary>Installs the packages at the versions given.</summary>
    Task InstallPackagesAsync(string projectPath, IReadOnlyDictionary<string, string> packages, CancellationToken cancellationToken = default);

    /// <summary>Puts right what <see cref="Diagnose"/> finds, and returns what is left.</summary>
    Task<ProjectDiagnosis> RepairAsync(string projectPath, IProgress<SetupProgress>? progress = null, CancellationToken cancellationToken = default);
}
