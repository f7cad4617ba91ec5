namespace TELNELIN.Core.Bridge;

/// <summary>
/// Where the gizmo sits on the selection: its transform origin or the centre of its mesh.
/// </summary>
public enum BridgeGizmoPivot
{
    Origin,
    Center
}
