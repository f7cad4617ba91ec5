using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Adopts sampled transform rows as scene work: each followed row becomes the
/// placement of its root entry, creating it on first sight with an identity
/// original.
/// </summary>
public static class FollowedOverrides
{
    /// <summary>
    /// Returns the number of rows applied; null or empty input returns 0 and changes nothing.
    /// </summary>
    public static int Adopt(AvatarProject project, IReadOnlyList<BridgeFollowedTransform>? followed, DateTimeOffset now,
        IAssetRepository? assets = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        if (followed is not { Count: > 0 })
        {
            return 0;
        }

        var applied = 0;
        foreach (BridgeFollowedTransform row in followed)
        {
            // Rows without a path and anchor transforms are not adoptable work.
            if (string.IsNullOrEmpty(row.Path) || BridgeAnchorNames.IsAnchorPath(row.Path))
            {
                continue;
            }

            // Paths match ordinally, so paths that differ only in case get separate entries.
            TransformOverride? entry = project.TransformOverrides.FirstOrDefault(o => string.Equals(o.Path, row.Path, StringComparison.Ordinal));
            if (entry is null)
            {
                // New entries record identity as the original: zero position and rotation and unit
                // scale, which is the reference point for the sampled values.
                entry = new TransformOverride
                {
                    Path = row.Path,
                    DisplayName = OutfitOwnership.ItemRootName(project, row.Path, assets) ?? ScenePathSegments.Leaf(row.Path),
                    OriginalPosition = TransformVector.Zero(),
                    OriginalRotation = TransformVector.Zero(),
                    OriginalScale = TransformVector.One(),
                    CreatedAt = now,
                };
                project.TransformOverrides.Add(entry);
            }

            // An existing entry keeps its original values and creation time; only the current
            // placement and UpdatedAt change.
            entry.Position = Vector(row.Position);
            entry.Rotation = Vector(row.Rotation);
            entry.Scale = Vector(row.Scale);
            entry.UpdatedAt = now;
            // Duplicate paths in one batch each count, and the last row wins.
            applied++;
        }

        return applied;
    }

    private static TransformVector Vector(BridgeVector3 v) => TransformVector.Of(v.X, v.Y, v.Z);
}
