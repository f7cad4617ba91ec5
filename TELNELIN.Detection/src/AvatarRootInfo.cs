namespace TELNELIN.Detection;

/// <summary>An avatar root observed in a .unitypackage prefab.</summary>
public sealed record AvatarRootInfo(
    string Name,
    string Path,
    string SourcePrefabGuid,
    bool Active,
    int SkinnedMeshRendererCount)
{
    /// <summary>Source object identity for the avatar root, when known.</summary>
    public long? SourceObjectId { get; init; }
}
