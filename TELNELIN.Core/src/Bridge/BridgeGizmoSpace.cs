namespace TELNELIN.Core.Bridge;

/// <summary>
/// The space a gizmo, a modal transform or a transform field works in.
/// </summary>
public enum BridgeGizmoSpace
{
    Local,
    World
}
