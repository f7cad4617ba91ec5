using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>WHY: a pure assembly of the menu hierarchy from the shipped menu parameter rows (+ submenu rows), the controller toggle registry, the owned sockets and the persisted tidy-up records. No I/O.
///   RULES: a non-submenu row is a leaf; a submenu row makes (or names) a submenu. A Move re-roots a row, and every row below it follows its new effective location. A menu Hide hides the whole submenu (descendants hidden too). Menu toggles attach to their submenu; other toggles become leaves under their page.
///   HOW: effective paths applied shallow-first (resolve-once); shipped rows, then toggles, then overrides for menus with no row or toggle. Socket rows (source "socket") join the shipped rows as ordinary leaves, carrying their owned socket with them; per-socket tidy-up overrides are a side table keyed by the row's component path.</summary>
public static class MenuTree
{
    public const string TelnelinSource = "telnelin";
    public const string ModularAvatarSource = "modularAvatar";
    public const string SocketSource = "socket";
    public const string ReactiveSource = "reactive";

    public static MenuTreeNode Build(IEnumerable<AbilityToggle> toggles, IEnumerable<BridgeMenuItem> shippedItems,
                                     IEnumerable<MenuOverride> overrides) =>
        Build(toggles, shippedItems, overrides, Array.Empty<Socket>(), Array.Empty<SocketOverride>());

    public static MenuTreeNode Build(IEnumerable<AbilityToggle> toggles, IEnumerable<BridgeMenuItem> shippedItems,
                                     IEnumerable<MenuOverride> overrides,
                                     IEnumerable<Socket> sockets,
                                     IEnumerable<SocketOverride> socketOverrides)
    {
        ArgumentNullException.ThrowIfNull(toggles);
        ArgumentNullException.ThrowIfNull(shippedItems);
        ArgumentNullException.ThrowIfNull(overrides);
        ArgumentNullException.ThrowIfNull(sockets);
        ArgumentNullException.ThrowIfNull(socketOverrides);

        var overrideByPath = new Dictionary<string, MenuOverride>(StringComparer.Ordinal);
        // Duplicate paths collapse so that the last override wins. Ordinal comparison keeps
        // case-differing paths apart.
        foreach (var o in overrides) overrideByPath[o.Path] = o;
        var socketList = sockets.ToList();
        var socketOverrideByPath = new Dictionary<string, SocketOverride>(StringComparer.Ordinal);
        // Duplicate socket override paths collapse in the same way, with the last one winning.
        foreach (var o in socketOverrides) socketOverrideByPath[o.Path] = o;

        // All shipped rows join the model except those tagged with the live source.
        var items = shippedItems.Where(i => !string.Equals(i.Source, TelnelinSource, StringComparison.Ordinal)).ToList();

        var effective = ComputeEffectivePaths(items, overrideByPath);

        var root = new MenuTreeNode { Path = string.Empty, Name = string.Empty, IsMenu = true };
        var menus = new Dictionary<string, MenuTreeNode>(StringComparer.Ordinal) { [string.Empty] = root };

        foreach (var i in items)
        {
            // Every entry in items got an effective path above, so this lookup never misses.
            // Duplicate shipped paths share one entry.
            var path = effective[i.Path];
            var isSocket = IsSocketItem(i);
            // Socket rows carry no path-keyed tidy-up: their tidy-up lives in the side table.
            var pathOverride = isSocket ? null : overrideByPath.GetValueOrDefault(i.Path);
            if (string.Equals(i.Type, "subMenu", StringComparison.Ordinal))
            {
                var node = EnsureMenu(menus, path);
                // The ??= assignments also keep a toggle or row that attached earlier. The submenu
                // node may already exist because EnsureMenu created it on behalf of a deeper row.
                node.Item ??= i;          // the first submenu row wins
                node.Override ??= pathOverride; // the first-come override wins
            }
            else
            {
                // Missing ancestor menus are created on demand through recursion, which stops at
                // the root keyed by the empty path.
                var parent = EnsureMenu(menus, MenuPaths.Parent(path));
                parent.ChildList.Add(new MenuTreeNode
                {
                    Path = path,
                    Name = MenuPaths.Leaf(path),
                    Item = i,
                    Override = pathOverride,
                    OwnedSocket = isSocket ? OwnedSocketAt(socketList, i.ComponentPath) : null,
                    SocketOverride = isSocket && i.ComponentPath is { } sp
                        ? socketOverrideByPath.GetValueOrDefault(sp)
                        : null,
                });
            }
        }

        foreach (var t in toggles)
        {
            if (t.Kind == ToggleKind.Menu)
            {
                // Menu toggles must carry a MenuPath. A null here would fail in the dictionary
                // lookup.
                var node = EnsureMenu(menus, t.MenuPath!);
                node.Toggle ??= t;
            }
            else
            {
                var page = EnsureMenu(menus, t.Page);
                // Non-menu toggles are added as leaves under their page, without any override,
                // socket data or effective-path remapping.
                page.ChildList.Add(new MenuTreeNode { Path = t.MenuPath!, Name = t.Name, Toggle = t });
            }
        }

        // Menus with neither a row nor a toggle take their override by path.
        foreach (var node in menus.Values)
            if (node.Item is null && node.Toggle is null && node.Path.Length > 0)
                node.Override = overrideByPath.GetValueOrDefault(node.Path);

        // Hidden state is propagated last, so that overrides attached in the pass above are taken
        // into account.
        PropagateHidden(root, false);
        return root;
    }

    private static bool IsSocketItem(BridgeMenuItem item) =>
        string.Equals(item.Source, SocketSource, StringComparison.Ordinal);

    /// <summary>The socket owned at the row's scene path; null when the row binds none.</summary>
    private static Socket? OwnedSocketAt(List<Socket> sockets, string? scenePath)
    {
        if (!BridgeSocketNames.IsSocketPath(scenePath)) return null;
        // When several sockets share a scene path, the first one in input order is used.
        return sockets.FirstOrDefault(s => string.Equals(SocketSpecLists.ScenePath(s), scenePath, StringComparison.Ordinal));
    }

    /// <summary>
    /// Effective paths, shallow-first (resolve-once): a Move rule sets a row's effective path, and every
    /// descendant row follows its parent's effective path for free.
    /// </summary>
    private static Dictionary<string, string> ComputeEffectivePaths(List<BridgeMenuItem> items, Dictionary<string, MenuOverride> overrideByPath)
    {
        var effective = new Dictionary<string, string>(StringComparer.Ordinal);
        // Rows are resolved in order of path depth, so a parent's effective path is always
        // recorded before any of its children is visited.
        foreach (var i in items.OrderBy(i => MenuPaths.Segments(i.Path).Count))
        {
            // Socket rows ignore path-keyed Move rules.
            if (!IsSocketItem(i) && overrideByPath.GetValueOrDefault(i.Path)?.MoveTo is { } target)
            {
                // A Move target is taken exactly as written. It is not joined to the parent's
                // effective path, so the row's descendants follow the target and not their shipped
                // parent.
                effective[i.Path] = target;
                continue;
            }
            var shippedParent = MenuPaths.Parent(i.Path);
            // Example: "A/B/c" has shipped parent "A/B" and leaf "c". If "A/B" was moved to "X",
            // the child resolves to "X/c".
            var leaf = shippedParent.Length == 0 ? i.Path : i.Path[(shippedParent.Length + 1)..];
            // If the shipped parent has no row of its own, its path is resolved through the nearest
            // ancestor that has one, so a child below a row-less menu still follows a moved ancestor.
            var parent = ResolveShippedPath(effective, shippedParent);
            effective[i.Path] = parent.Length == 0 ? leaf : parent + "/" + leaf;
        }
        return effective;
    }

    private static string ResolveShippedPath(Dictionary<string, string> effective, string shippedPath)
    {
        if (shippedPath.Length == 0) return shippedPath;
        if (effective.TryGetValue(shippedPath, out var resolved)) return resolved;
        var up = MenuPaths.Parent(shippedPath);
        var upResolved = ResolveShippedPath(effective, up);
        var leaf = up.Length == 0 ? shippedPath : shippedPath[(up.Length + 1)..];
        return upResolved.Length == 0 ? leaf : upResolved + "/" + leaf;
    }

    private static MenuTreeNode EnsureMenu(Dictionary<string, MenuTreeNode> menus, string path)
    {
        if (menus.TryGetValue(path, out var existing)) return existing;
        var parent = EnsureMenu(menus, MenuPaths.Parent(path));
        var node = new MenuTreeNode { Path = path, Name = MenuPaths.Leaf(path), IsMenu = true };
        parent.ChildList.Add(node);
        menus[path] = node;
        return node;
    }

    /// <summary>A hidden submenu hides its whole subtree - descendants are hidden too.</summary>
    private static void PropagateHidden(MenuTreeNode node, bool hiddenAbove)
    {
        foreach (var child in node.ChildList)
        {
            child.HiddenByAncestor = hiddenAbove;
            // Hidden state is inherited downward only. A node's own Hide flag is not written to
            // its HiddenByAncestor. It only affects the nodes below it.
            PropagateHidden(child, hiddenAbove || child.Override?.Hide == true);
        }
    }
}
