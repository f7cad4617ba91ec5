/*
 * Reasons a customization call can fail, from a project, entry or anchor that cannot be found
 * through a missing editor, package, texture or GoGoLoco install failure.
 */
namespace TELNELIN.Core.Customization;

public enum CustomizationError
{
    ProjectNotFound,
    BaseNotApplied,
    ProjectNotProvisioned,
    InvalidEntry,
    UnknownPreset,
    CustomizationNotFound,
    SelectionNotFound,
    SceneOutOfSync,
    PartOverrideNotFound,
    AnchorNotFound,
    BoneNotFound,
    NotAttachable,
    AnchorInUse,
    SocketNotFound,
    PlugNotFound,
    EditorNotRunning,
    PackageInstallFailed,
    TextureFileMissing,
    TextureImportTimedOut,
    TextureFileUnreadable,
    TextureLibraryUnwritable,
    GoGoLocoCopyConflict,
    GoGoLocoInstallFailed
}
