namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// Why an avatar test could not start, run or stop.
/// </summary>
public enum AvatarTestError
{
    ProjectNotProvisioned,
    RecipeSyncFailed,
    StartFailed,
    BuildBlocked,
    BuildFailed,
    Timeout,
    EditorExited,
    StopFailed,
    PlayModeExitFailed,
    ResidueDetected,
    BaseNotApplied,
    MissingFiles,
    PackagesUnavailable
}
