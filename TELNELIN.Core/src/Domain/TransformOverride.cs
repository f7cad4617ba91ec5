/*
 * Stores edits to each object's transform and turns them into the transform specs sent across the
 * bridge. Each TransformOverride keeps the object's original position, rotation and scale beside
 * nullable edited values, where null means that component is not edited. TransformSpecLists.Build
 * drops overrides with no edited component and passes the nullable vectors through as nullable
 * bridge vectors.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>Position, rotation, and scale on one GameObject in the Unity project.</summary>
public sealed class TransformOverride
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Path { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public TransformVector OriginalPosition { get; set; } = TransformVector.Zero();

    public TransformVector OriginalRotation { get; set; } = TransformVector.Zero();

    /// <summary>
    /// Defaults to one on each axis rather than zero, so an unset original scale is the identity.
    /// </summary>
    public TransformVector OriginalScale { get; set; } = TransformVector.One();

    public TransformVector? Position { get; set; }

    public TransformVector? Rotation { get; set; }

    public TransformVector? Scale { get; set; }

    public SurfaceUpAxis SurfaceUp { get; set; }

    public double SurfaceOffset { get; set; }

    public bool SurfaceKeepRotation { get; set; }

    /// <summary>
    /// The surface settings do not count here. An override with only SurfaceUp or SurfaceOffset set
    /// returns false, and Build drops it.
    /// </summary>
    public bool HasAnyComponent() => Position is not null || Rotation is not null || Scale is not null;

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class TransformVector
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }

    public static TransformVector Zero() => new();

    public static TransformVector One() => new() { X = 1, Y = 1, Z = 1 };

    public static TransformVector Of(double x, double y, double z) => new() { X = x, Y = y, Z = z };

    /// <summary>
    /// Returns a new instance. TransformVector is a mutable class, so sharing one between two
    /// owners would let an edit through one show up in the other.
    /// </summary>
    public TransformVector Copy() => Of(X, Y, Z);

    public bool IsFinite() => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Z);
}

public static class TransformSpecLists
{
    /// <summary>
    /// Order is kept. Each null component stays null in the spec instead of being replaced by its
    /// original value.
    /// </summary>
    public static List<BridgeTransformSpec> Build(IEnumerable<TransformOverride> overrides)
        => overrides
            .Where(o => o.HasAnyComponent())
            .Select(o => new BridgeTransformSpec(o.Path, ToBridge(o.Position), ToBridge(o.Rotation), ToBridge(o.Scale)))
            .ToList();

    private static BridgeVector3? ToBridge(TransformVector? vector)
        => vector is null ? null : new BridgeVector3(vector.X, vector.Y, vector.Z);
}
