namespace TELNELIN.Core.Bridge;

/// <summary>
/// What a viewport hover or pick landed on. The wire name "object" reads as Mesh; anything the
/// client does not know reads as None.
/// </summary>
public enum BridgeViewportHitKind
{
    None,
    Bone,
    Anchor,
    Mesh,
    Handle,
    PhysBone,
    Socket,
    Plug,
    ItemBone,
    Footprint,
    Part,
    Boundary
}
