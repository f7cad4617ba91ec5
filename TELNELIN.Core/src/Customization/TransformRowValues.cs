using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Derives transform-editor row values. A row arriving from any path — the outliner, a viewport pick, or the
/// one-shot selected-object read — shows its Position/Rotation/Scale, so a pick the tree never listed does not
/// render zeros.
/// </summary>
/// <remarks>
/// Nothing is fabricated — only values the bridge has already returned are used, and the tree row takes
/// precedence whenever it exists.
/// </remarks>
public static class TransformRowValues
{
    /// <summary>The row the editor displays: the tree row when the outliner has one, otherwise a synthetic row
    /// built from the one-shot object read if it is the same object the user picked; otherwise null.</summary>
    public static BridgeBone? RowFor(BridgeBone? treeRow, string? objectPath, BridgeTransformInfo? objectRead)
    {
        // The outliner row wins even when a fresh object read exists, so the editor never mixes
        // two sources for one object.
        if (treeRow != null)
        {
            return treeRow;
        }
        // An ordinal path match guards against a stale read of a previously picked object being
        // shown for the new pick; any missing input yields null rather than a zero row.
        if (objectPath == null || objectRead == null || !string.Equals(objectRead.Path, objectPath, StringComparison.Ordinal))
        {
            return null;
        }
        // Only reached when the tree has no row, so the synthetic row stands in for a viewport
        // pick the outliner never listed.
        return RowOf(objectRead);
    }

    /// <summary>A transform read as a row, carrying its local and world values.</summary>
    public static BridgeBone RowOf(BridgeTransformInfo read)
    {
        ArgumentNullException.ThrowIfNull(read);
        // Depth is fixed at 0 and the flag at false because a lone read carries no tree position;
        // a null parent becomes an empty string.
        return new BridgeBone(
            read.Path, read.Name, read.ParentPath ?? string.Empty, 0, read.HumanBone, false,
            read.Position, read.Rotation, read.Scale, read.Authored,
            read.WorldPosition, read.WorldRotation, read.WorldScale);
    }

    /// <summary>The value a field displays. In local space it is the entry's draft over the row's local value;
    /// in world space it is the row's world value as read (falling back to the local value), ignoring the draft.
    /// Scale always shows the local value with the draft over it.</summary>
    public static TransformVector Shown(BridgeBone row, TransformOverride? entry, TransformComponent component, BridgeGizmoSpace space)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Any space other than World is treated as local.
        var world = space == BridgeGizmoSpace.World;
        // In world space position and rotation ignore the draft entirely, so a draft is visible
        // only in local space; scale has no world branch and always shows the draft over the local
        // value.
        return component switch
        {
            TransformComponent.Position => world ? Vector(row.WorldPosition ?? row.Position) : (entry?.Position?.Copy() ?? Vector(row.Position)),
            TransformComponent.Rotation => world ? Vector(row.WorldRotation ?? row.Rotation) : (entry?.Rotation?.Copy() ?? Vector(row.Rotation)),
            _ => entry?.Scale?.Copy() ?? Vector(row.Scale),
        };
    }

    /// <summary>Whether a field currently shows a draft rather than the row value.</summary>
    public static bool Overrides(TransformOverride? entry, TransformComponent component) =>
        component switch
        {
            TransformComponent.Position => entry?.Position != null,
            TransformComponent.Rotation => entry?.Rotation != null,
            _ => entry?.Scale != null,
        };

    /// <summary>The server's current authoritative value for a transform: the authored value when present,
    /// otherwise the row's value.</summary>
    public static TransformVector Baseline(BridgeBone row, TransformComponent component)
    {
        ArgumentNullException.ThrowIfNull(row);
        return component switch
        {
            TransformComponent.Position => Vector(row.Authored?.Position ?? row.Position),
            TransformComponent.Rotation => Vector(row.Authored?.Rotation ?? row.Rotation),
            _ => Vector(row.Authored?.Scale ?? row.Scale),
        };
    }

    /// <summary>The value a per-component field reverts to: the row's currently authored value when present,
    /// else the original value the entry pinned when the edit began.</summary>
    public static TransformVector ResetTarget(BridgeBone row, TransformOverride entry, TransformComponent component)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(entry);
        // The authored value is preferred over the pinned original, so a reset follows what the
        // server now holds rather than what the edit started from.
        return component switch
        {
            TransformComponent.Position => row.Authored?.Position is { } p ? Vector(p) : entry.OriginalPosition.Copy(),
            TransformComponent.Rotation => row.Authored?.Rotation is { } r ? Vector(r) : entry.OriginalRotation.Copy(),
            _ => row.Authored?.Scale is { } s ? Vector(s) : entry.OriginalScale.Copy(),
        };
    }

    private static TransformVector Vector(BridgeVector3 v) => TransformVector.Of(v.X, v.Y, v.Z);
}
