namespace TELNELIN.Core.Bridge;

/// <summary>
/// How a dialog came to the front: on its own, or together with the editor window that owns it.
/// </summary>
public enum EditorDialogSurfacing
{
    Alone,
    WithOwner
}
