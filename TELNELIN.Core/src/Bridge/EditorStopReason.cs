/*
 * Reasons the editor is being stopped, from app exit to a compile recheck.
 */
namespace TELNELIN.Core.Bridge;

public enum EditorStopReason
{
    AppExit,
    ProjectClosed,
    ProjectDeleted,
    SessionStopped,
    PackageInstall,
    UploadCancelled,
    BuildFaulted,
    EditorUnresponsive,
    CompileRecheck
}
