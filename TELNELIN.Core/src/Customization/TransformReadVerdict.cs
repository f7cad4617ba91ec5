/*
 * Whether a transform read can be shown, or which blocker stops it.
 */
namespace TELNELIN.Core.Customization;

public enum TransformReadVerdict
{
    Show,
    EditorNotReady,
    AvatarNotInScene,
    SelectionGone,
    EditorBusy,
    HeldByUnityWindow
}
