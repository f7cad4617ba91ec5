namespace TELNELIN.Core.Setup;

/// <summary>
/// How an install of Unity Hub failed: the installer exited non-zero, reported success but left no
/// Hub behind, or never started.
/// </summary>
public enum HubInstallVerdict
{
    ExitNonZero,
    NotFoundAfterInstall,
    NoProcess,
    /// <summary>Another installer already held the machine.</summary>
    Busy,
    /// <summary>The probe for another installer could not tell.</summary>
    ProbeInconclusive
}
