/*
 * Holds optional position, rotation and scale vectors; HasAny reports whether at least one of them
 * is set.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeAuthoredTransform(
    BridgeVector3? Position,
    BridgeVector3? Rotation,
    BridgeVector3? Scale)
{
    public bool HasAny => Position is not null || Rotation is not null || Scale is not null;
}
