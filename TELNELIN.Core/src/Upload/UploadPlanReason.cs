/*
 * Declares two plain enums, one naming reasons behind an upload plan, one naming why shrink
 * removal was skipped.
 */
namespace TELNELIN.Core.Upload;

public enum UploadPlanReason
{
    NothingBuiltChanged,
    NeverUploaded,
    NotStamped,
    Unsynced,
    Unreadable,
    Changed,
    SceneNamesAnother
}

public enum ShrinkRemovalSkipReason
{
    None,
    TraceUnavailable,
    ClothingToggleable,
    NoCandidates
}
