/*
 * Describes a bone that belongs to an item, carrying the item's path and name, attachment info and
 * the same transform data as a skeleton bone.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeItemBone(
    string Path,
    string Name,
    string ParentPath,
    int Depth,
    string ItemPath,
    string ItemName,
    BridgeAttachmentInfo Attachment,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    BridgeVector3 Scale,
    BridgeAuthoredTransform? Authored = null,
    BridgeVector3? WorldPosition = null,
    BridgeVector3? WorldRotation = null,
    BridgeVector3? WorldScale = null)
{
    /// <summary>
    /// An empty parent path marks the item's root bone.
    /// </summary>
    public bool IsItemRoot => ParentPath.Length == 0;
    /// <summary>
    /// The property pattern gives false when Locked is null or when any one of the three flags is
    /// false.
    /// </summary>
    public bool FullyLocked
        => Attachment.Locked is { Position: true, Rotation: true, ScaleLocked: true };
}
