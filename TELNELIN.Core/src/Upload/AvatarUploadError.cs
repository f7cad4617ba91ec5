/*
 * Failure kinds are plain named constants numbered from zero in declaration order, so inserting or
 * reordering members changes the numeric value of every member after that point.
 */
namespace TELNELIN.Core.Upload;

/// <summary>The kind of failure an <see cref="AvatarUploadException"/> carries.</summary>
public enum AvatarUploadError
{
    /// <summary>
    /// Because it is first, Unknown has the value zero, which is also what an unset or default
    /// AvatarUploadError holds.
    /// </summary>
    Unknown,
    AlreadyRunning,
    ProjectNotProvisioned,
    BaseNotApplied,
    UnsyncedChanges,
    NothingChanged,
    NeverUploaded,
    TakeOverUpdatePending,
    PieceDecimationGone,
    EditorUnavailable,
    EditorUnresponsive,
    PackageInstallFailed,
    TestResidue,
    AutoFixFailed,
    ValidationFailed,
    MissingFiles,
    BuildFailed,
    BuildFaulted,
    ApiUnavailable,
    NotLoggedIn,
    NotOwner,
    ForeignBlueprint,
    ConsentFailed,
    NotAttested,
    ThumbnailMissing,
    PanelClosed,
    Timeout,
    UploadFailed,
}
