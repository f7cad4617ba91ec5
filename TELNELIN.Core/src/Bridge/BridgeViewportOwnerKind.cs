namespace TELNELIN.Core.Bridge;

/// <summary>
/// The kind of thing that owns a hovered handle or marker.
/// </summary>
public enum BridgeViewportOwnerKind
{
    Bone,
    SceneObject,
    Plug
}
