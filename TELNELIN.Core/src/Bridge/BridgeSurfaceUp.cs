namespace TELNELIN.Core.Bridge;

/// <summary>
/// Which local axis of a surface-placed object points away from the surface.
/// </summary>
public enum BridgeSurfaceUp
{
    PlusY,
    PlusZ,
    MinusY
}
