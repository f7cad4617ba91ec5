namespace TELNELIN.Core.Bridge;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Maps a viewport click onto the rows the side panel is showing (H2). Extracted so the target rule
/// is testable on plain data — the same reason ViewportClickCycle and ViewportFrameRatePlan are.
/// The pick carries the WPF element under the cursor before it carries the 3D hit, so identity is
/// what the caller read off that element and filters maintained: swatch scopes against swatch
/// cards, part paths against part rows, item names against item groups. Every lookup walks up to
/// the nearest shown ancestor — the leaf-capped picks can land on an odd descendant or sibling of
/// the row the user meant, and least-astonishment is the ROADMAP's own H2 note.
/// </summary>
public static class ViewportPickTargets
{
    /// <summary>
    /// The CAS swatch card under a material pick: among cards binding the hit triangle's material
    /// path, the one whose slot is the hit's slot — spawns and components bind several slots to one
    /// material. The pick's slot list (the EXACT one-triangle case) is the tie-breaker for multi-slot
    /// material bindings; byte-identical under older bridges that set only Slot. Null when no card
    /// matches.
    /// </summary>
    public static T? MaterialSlot<T>(BridgeViewportPick pick, IEnumerable<T> cards, Func<T, (string Path, int Slot)> keyOf) where T : class
    {
        ArgumentNullException.ThrowIfNull(pick);
        ArgumentNullException.ThrowIfNull(cards);
        ArgumentNullException.ThrowIfNull(keyOf);
        if (!pick.Hit || pick.Path is not { } path || pick.Slot is not { } slot || string.IsNullOrEmpty(pick.MaterialPath))
        {
            return null;
        }

        // Path matching is ordinal, so material paths differing only in case never match.
        var matches = cards.Where(c => string.Equals(keyOf(c).Path, path, StringComparison.Ordinal)).ToList();
        // Exact slot first, then any other slot the pick proved the triangle maps to (the old behavior
        // and the first positional fallback). Byte-identical under older bridges: Slots empty.
        foreach (var candidate in new[] { slot }.Concat(pick.Slots ?? Array.Empty<int>()))
        {
            // Among cards for the same path and slot, the first in enumeration order wins.
            if (matches.FirstOrDefault(c => keyOf(c).Slot == candidate) is { } card)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// The part row for a world part pick: among rows whose path is the pick path or a prefix of
    /// it, the deepest (the first at the nearest ancestor). Null when no row matches.
    /// </summary>
    public static T? PartRow<T>(BridgeViewportPick pick, IEnumerable<T> rows, Func<T, string> pathOf) where T : class
    {
        ArgumentNullException.ThrowIfNull(pick);
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(pathOf);
        if (!pick.Hit || string.IsNullOrEmpty(pick.Path))
        {
            return null;
        }

        // TryAdd keeps the first row for a duplicate path, so later rows with that path are never
        // returned.
        var byPath = new Dictionary<string, T>(StringComparer.Ordinal);
        foreach (var row in rows)
        {
            byPath.TryAdd(pathOf(row), row);
        }

        // Ancestry is path-segment prefix, so walking up from the pick path terminates at the
        // nearest shown ancestor (Workspace root rows have paths with no parent).
        for (var path = pick.Path; path.Length > 0; path = Parent(path))
        {
            if (byPath.TryGetValue(path, out var row))
            {
                return row;
            }
        }

        return null;
    }

    /// <summary>
    /// The item for a workspace Item-node pick: the first row whose best path is the pick's item
    /// name (the self-path registration), or failing that a prefix of it (the installed model's
    /// root node path — the same rule PartRow applies to leaf-capped picks). Null when no row matches.
    /// </summary>
    public static T? ItemGroup<T>(BridgeViewportPick pick, IEnumerable<T> groups, Func<T, IEnumerable<string>> partPathsOf) where T : class
    {
        ArgumentNullException.ThrowIfNull(pick);
        ArgumentNullException.ThrowIfNull(groups);
        ArgumentNullException.ThrowIfNull(partPathsOf);
        if (!pick.Hit || string.IsNullOrEmpty(pick.Item))
        {
            return null;
        }

        // The "/" suffix keeps item "Car" from matching a path such as "Cargo/Wheel"; only whole
        // path segments count.
        return groups.FirstOrDefault(g => partPathsOf(g).Any(p =>
            string.Equals(p, pick.Item, StringComparison.Ordinal) ||
            p.StartsWith(pick.Item + "/", StringComparison.Ordinal)));
    }

    private static string Parent(string path)
    {
        var cut = path.LastIndexOf('/');
        // A path without '/' has no parent and yields empty, which ends PartRow's walk.
        return cut < 0 ? string.Empty : path[..cut];
    }
}
