/*
 * Outcomes of bringing up a workspace's scene, from already active to open failed.
 */
namespace TELNELIN.Core.Bridge;

public enum WorkspaceSceneOutcome
{
    AlreadyActive,

    Opened,

    NoSavedScene,

    KeptUnsaved,

    Unread,

    OpenFailed
}
