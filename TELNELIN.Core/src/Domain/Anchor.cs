using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>A named transform the user has added to the avatar, as a child of a bone the model already has.</summary>
public sealed class Anchor
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    public string BonePath { get; set; } = string.Empty;

    public string BoneDisplayName { get; set; } = string.Empty;

    public TransformVector Position { get; set; } = TransformVector.Zero();

    public TransformVector Rotation { get; set; } = TransformVector.Zero();

    public TransformVector Scale { get; set; } = TransformVector.One();

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public static class AnchorSpecLists
{
    public static List<BridgeAnchorSpec> Build(IEnumerable<Anchor> anchors)
        => anchors
            .Select(a => new BridgeAnchorSpec(a.Id, a.Name, a.BonePath, ToBridge(a.Position), ToBridge(a.Rotation), ToBridge(a.Scale)))
            .ToList();

    /// <summary>The scene path an anchor's object sits at, the one the transform list keys its record under.</summary>
    public static string ScenePath(Anchor anchor)
        => ScenePathSegments.Child(anchor.BonePath, BridgeAnchorNames.ObjectName(anchor.Name));

    /// <summary>
    /// Anchor vectors are never null, unlike those of a transform override.
    /// </summary>
    private static BridgeVector3 ToBridge(TransformVector vector) => new(vector.X, vector.Y, vector.Z);
}
