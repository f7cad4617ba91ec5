namespace TELNELIN.Core.Setup;

/// <summary>
/// How an install of Unity Hub failed: the installer exited non-zero, reported success but left no
/// Hub behind, or never started.
/// </summary>
public enum HubInstallVerdict
{
    ExitNonZero,
    NotFoundAfterInstall,
    NoProcess
}
