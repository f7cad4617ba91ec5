/*
 * Describes one skeleton bone by its path, parent path, depth and human bone label, with a local
 * transform plus optional authored and world transforms.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeBone(
    string Path,
    string Name,
    string ParentPath,
    int Depth,
    string HumanBone,
    bool Primary,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    BridgeVector3 Scale,
    BridgeAuthoredTransform? Authored = null,
    BridgeVector3? WorldPosition = null,
    BridgeVector3? WorldRotation = null,
    BridgeVector3? WorldScale = null);
