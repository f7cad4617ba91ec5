using System;
using System.Collections.Generic;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>The pure logic behind socket-menu rows' context menus, shared by
/// every consumer. Socket menus come from components: one
/// <see cref="BridgeMenuItem"/> is synthesized per component-tagged entry, and
/// the legacy store's per-item entries are the actual edit surface. Renaming
/// writes <see cref="MenuOverride.MoveTo"/>, the icon picker writes
/// <see cref="MenuOverride.IconSourcePath"/>, and Hide writes
/// <see cref="MenuOverride.Hide"/>.</summary>
public static class SocketMenuEdits
{
    /// <summary>The synthesized-menu root a socket row's item synthesizes under:
    /// the item's path minus its trailing "/" + MenuName. Null when
    /// <paramref name="item"/> is not a synthesized socket menu with a
    /// recognizable MenuName.</summary>
    public static string Root(BridgeMenuItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Source is compared ordinally, so "Socket" or "socket " is not treated as a socket item.
        if (!string.Equals(item.Source, "socket", StringComparison.Ordinal))
        {
            return null;
        }

        string menuName = item.MenuName;
        // Requiring Path to be longer than "/" + MenuName guarantees a non-empty root; "/Copy"
        // with MenuName "Copy" returns null.
        if (menuName == null || menuName.Length == 0
            || item.Path.Length <= menuName.Length + 1
            || !item.Path.EndsWith("/" + menuName, StringComparison.Ordinal))
        {
            return null;
        }

        string path = item.Path;
        int rootLength = menuName.Length + 1;
        // Strips "/" + MenuName: Path "Tools/Edit/Copy" with MenuName "Edit/Copy" gives "Tools".
        return path[..(path.Length - rootLength)];
    }

    /// <summary>The MenuName a rename or move invents for a synthesized row: the
    /// part of <paramref name="path"/> below <paramref name="root"/>. Null when
    /// the path is not strictly under <paramref name="root"/> — a cross-root
    /// move, which the UI must surface rather than silently fire.</summary>
    public static string MenuNameUnderRoot(string root, string path)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(path);
        string prefix = root + "/";
        // The path must be strictly longer than root + "/", so moving onto the root itself, or
        // onto a sibling such as "A/Bx" for root "A/B", yields null.
        if (path.Length <= prefix.Length || !path.StartsWith(prefix, StringComparison.Ordinal))
        {
            return null;
        }

        // Root "Tools" and path "Tools/Edit/Paste" give "Edit/Paste".
        return path[prefix.Length..];
    }

    /// <summary>The MenuName a rename invents: swap the menu path's leaf for the
    /// new name, keeping its folder (same folder, new leaf).</summary>
    public static string RenameLeaf(string menuName, string leaf)
    {
        ArgumentNullException.ThrowIfNull(menuName);
        ArgumentNullException.ThrowIfNull(leaf);
        return MenuPaths.Join(MenuPaths.Parent(menuName), leaf);
    }

    /// <summary>One coercion per legacy-store override whose path matches a live
    /// socket-synthesized item. A <see cref="MenuOverride.MoveTo"/> outside the
    /// item's root yields no MenuName and sets MoveDropped.</summary>
    /// <param name="overrides">The legacy store's overrides.</param>
    /// <param name="items">The merged menu tree to match the overrides against.</param>
    public static IReadOnlyList<SocketMenuCoercion> PlanCoercions(
        IEnumerable<MenuOverride> overrides,
        IEnumerable<BridgeMenuItem> items)
    {
        ArgumentNullException.ThrowIfNull(overrides);
        ArgumentNullException.ThrowIfNull(items);

        // Keyed by the synthesized row's path, never by item id.
        Dictionary<string, BridgeMenuItem> synthesized = new(StringComparer.Ordinal);
        foreach (BridgeMenuItem item in items)
        {
            if (string.Equals(item.Source, "socket", StringComparison.Ordinal)
                && !string.IsNullOrEmpty(item.ComponentPath))
            {
                // TryAdd keeps the first item seen for a duplicate path; later items at the same
                // path are never matched.
                synthesized.TryAdd(item.Path, item);
            }
        }

        List<SocketMenuCoercion> coercions = new();
        foreach (MenuOverride ov in overrides)
        {
            if (!synthesized.TryGetValue(ov.Path, out BridgeMenuItem item))
            {
                continue; // nothing live at that path any more
            }

            // The root is the item's (its full menu path minus MenuName); a move
            // whose destination leaves that root is dropped.
            string menuName = null;
            bool moveDropped = false;
            string moveTo = ov.MoveTo;
            if (moveTo != null)
            {
                string root = Root(item);
                // A null root (item's path doesn't end in "/" + MenuName) also drops the move, so
                // any MoveTo on such an item sets MoveDropped.
                menuName = root != null ? MenuNameUnderRoot(root, moveTo) : null;
                // MoveDropped is set only when a MoveTo exists, so an override with no move never
                // reports a dropped move.
                moveDropped = menuName == null;
            }

            // One coercion per matching override, even one asking nothing; callers filter with
            // HasAnyField.
            coercions.Add(new SocketMenuCoercion(
                Legacy: ov,
                Item: item,
                MenuName: menuName,
                IconSourcePath: ov.IconSourcePath,
                MenuToggleOff: ov.Hide,
                MoveDropped: moveDropped));
        }

        return coercions;
    }
}
