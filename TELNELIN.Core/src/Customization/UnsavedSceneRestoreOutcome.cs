/*
 * Outcome of restoring an unsaved scene: nothing, restored, pending, or held.
 */
namespace TELNELIN.Core.Customization;

public enum UnsavedSceneRestoreOutcome
{
    Nothing,
    Restored,
    Pending,
    HeldForPlayMode,
    HeldForWindow
}
