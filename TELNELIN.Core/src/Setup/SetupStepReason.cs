namespace TELNELIN.Core.Setup;

/// <summary>
/// Which requirement a setup step failed. Every member has a token in
/// <see cref="SetupStepException.Token"/>; a member without one fails there.
/// </summary>
public enum SetupStepReason
{
    EditorNotPresentAfterInstall,
    EditorInstallFailed,
    EditorInstallLowDisk,
    EditorRemoveFailed,
    EnvNotReady,
    VrcGetMissing,
    VrcGetHashMismatch,
    VrcGetRepoFailed,
    VrcGetInstallFailed,
    VrcGetResolveFailed,
    BridgeBundleMissing,
    BridgeBundleMismatch,
    BundledDataMissing,
    ProjectDirNotEmpty,
    InstallerSignatureInvalid,
    InstallerSignerMismatch,
    ProcessNotStarted,
    EditorEvidenceUnconfirmed,
    EditorEvidenceChanged,
    EditorEvidenceStatError
}
