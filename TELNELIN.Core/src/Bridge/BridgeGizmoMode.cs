namespace TELNELIN.Core.Bridge;

/// <summary>
/// Which handles the viewport gizmo shows. None hides the gizmo; an unknown mode from the editor
/// reads as None.
/// </summary>
public enum BridgeGizmoMode
{
    None,
    Move,
    Rotate,
    Scale,
    All,
    Surface
}
