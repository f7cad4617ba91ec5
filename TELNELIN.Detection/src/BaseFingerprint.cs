namespace TELNELIN.Detection;

/// <summary>
/// One avatar base as the catalog knows it: its names and the skeleton and blend-shape names its
/// body carries.
/// </summary>
public sealed class BaseFingerprint
{
    public required string Slug { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>
    /// Names the base goes by in file, product and page names, matched on word boundaries.
    /// </summary>
    public IReadOnlyList<string> Aliases { get; init; } = [];

    /// <summary>
    /// Names that count only when marked for the base ("X用", "for X", "X対応"): too common to
    /// count as a plain mention.
    /// </summary>
    public IReadOnlyList<string> MarkerAliases { get; init; } = [];

    /// <summary>Bone (model node) names of the base's body.</summary>
    public IReadOnlyList<string> BoneNames { get; init; } = [];

    /// <summary>Blend-shape names of the base's body.</summary>
    public IReadOnlyList<string> BlendShapeNames { get; init; } = [];

    /// <summary>True for a base the user registered from one of their imports.</summary>
    public bool IsUserRegistered { get; init; }

    /// <summary>
    /// False for a name-only entry: it has no bones or blend shapes to test a skeleton against.
    /// </summary>
    public bool HasSkeletonData => BoneNames.Count + BlendShapeNames.Count > 0;
}
