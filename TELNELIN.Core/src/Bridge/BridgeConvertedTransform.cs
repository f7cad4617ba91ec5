namespace TELNELIN.Core.Bridge;

/// <summary>One joint's pose, converted into the gizmo's own space.</summary>
public sealed record BridgeConvertedTransform(
    string Path,
    BridgeGizmoSpace To,
    BridgeVector3 Position,
    BridgeVector3 Rotation);
