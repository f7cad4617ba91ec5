/*
 * Results of saving a scene on close: saved, or the reason it was not saved.
 */
namespace TELNELIN.Core.Customization;

public enum SceneCloseSaveOutcome
{
    Saved,
    Timeout,
    Failed,
    EditorGone,
    Busy
}
