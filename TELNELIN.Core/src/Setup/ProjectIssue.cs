using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Setup;

/// <summary>
/// What the project doctor found wrong with a project, one kind per check.
/// </summary>
public enum ProjectIssueKind
{
    MissingDirectory,
    MissingUnityManifest,
    UnityManifestMissingTestFramework,
    WrongEditorVersion,
    MissingVpmPackage,
    WrongVpmPackageVersion,
    PackageNotMaterialized,
    MissingBridgePackage,
    WrongBridgePackageVersion,
    EmbeddedPackageUnresolved,
    RegistryPackageNotCached,
    ProjectCompileErrors
}

/// <summary>
/// One finding of the project doctor: its kind and what it concerns (a folder, a file, a package
/// with its versions, or the compile summary).
/// </summary>
public sealed record ProjectIssue(ProjectIssueKind Kind, string Detail);

/// <summary>
/// Everything the project doctor found, and the editor's compile ledger when it read one. A project
/// with no issues is healthy.
/// </summary>
public sealed record ProjectDiagnosis(IReadOnlyList<ProjectIssue> Issues, BridgeCompileLedger? CompileLedger)
{
    public bool IsHealthy => Issues.Count == 0;
}
