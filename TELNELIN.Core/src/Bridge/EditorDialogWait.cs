namespace TELNELIN.Core.Bridge;

/// <summary>
/// What waiting on an editor dialog came to: somebody answered it, it is still up, or the host
/// cannot tell (no editor, or a dialog it cannot classify).
/// </summary>
public enum EditorDialogWait
{
    Unknown,
    Answered,
    StillUp
}
