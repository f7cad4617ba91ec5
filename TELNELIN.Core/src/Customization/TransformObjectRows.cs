using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// <summary>Transform tab's object listing. The order is:
/// carrier objects, each followed by its item tree;
/// item roots not already listed, each with its tree;
/// overridden objects that are neither anchors, sockets, plugs nor excluded;
/// the remaining sockets and plugs.
/// Each path is listed once. Sockets with an owned id come before other sockets, and
/// removed sockets come last; removed plugs come after the others.</summary>
public static class TransformObjectRows
{
    /// <param name="showItemBones">When set, every bone of an item is listed, nested under its
    /// nearest listed ancestor. Sockets, plugs, anchors and excluded paths are skipped but
    /// pass their parent on to their children. Otherwise only the carriers inside the item are
    /// listed, directly under the item.</param>
    public static IReadOnlyList<TransformObjectRow> Compose(
        IEnumerable<TransformCarrierInput> carriers,
        IEnumerable<string> overridePaths,
        IEnumerable<TransformSocketInput> sockets,
        IEnumerable<TransformPlugInput> plugs,
        IEnumerable<string> notObjectPaths,
        IEnumerable<TransformItemBoneInput> itemBones = null,
        bool showItemBones = false)
    {
        ArgumentNullException.ThrowIfNull(carriers);
        ArgumentNullException.ThrowIfNull(overridePaths);
        ArgumentNullException.ThrowIfNull(sockets);
        ArgumentNullException.ThrowIfNull(plugs);
        ArgumentNullException.ThrowIfNull(notObjectPaths);
        List<string> overrides = [.. overridePaths];
        HashSet<string> overridden = new HashSet<string>(overrides, StringComparer.Ordinal);
        HashSet<string> notObjects = new HashSet<string>(notObjectPaths, StringComparer.Ordinal);
        // Sockets sort owned first, then plain, then removed, and plugs sort removed last; the
        // tuple's HasObject slot carries IsRemoved, so a removed socket or plug is the one marked
        // as having an object.
        List<(string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId)> kinds = [.. sockets
            .OrderBy(s => s.OwnedId.HasValue ? 0 : (s.IsRemoved ? 2 : 1))
            .Select(s => (s.Path, TransformSelectionKind.Socket, s.IsRemoved, s.OwnedId))
            .Concat(plugs.OrderBy(p => p.IsRemoved ? 1 : 0)
                .Select(p => (p.Path, TransformSelectionKind.Plug, p.IsRemoved, (Guid?)null)))];
        Dictionary<string, (string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId)> kindByPath =
            new Dictionary<string, (string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId)>(StringComparer.Ordinal);
        // TryAdd keeps the first entry for a path, so a path given as both socket and plug stays a
        // socket, and an owned socket wins over a removed copy of the same path.
        foreach ((string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId) entry in kinds)
        {
            kindByPath.TryAdd(entry.Path, entry);
        }

        Dictionary<string, List<TransformItemBoneInput>> bonesByItem =
            new Dictionary<string, List<TransformItemBoneInput>>(StringComparer.Ordinal);
        List<TransformItemBoneInput> itemRoots = [];
        Dictionary<string, string> innerItemByPath = new Dictionary<string, string>(StringComparer.Ordinal);
        // A missing bone listing is read as empty, so no item trees are built and every carrier is
        // listed on its own.
        foreach (TransformItemBoneInput row in itemBones ?? [])
        {
            if (row.IsItemRoot)
            {
                itemRoots.Add(row);
            }
            else
            {
                // Only non-root bones are recorded as inside an item; the first item seen for a
                // path wins.
                innerItemByPath.TryAdd(row.Path, row.ItemPath);
            }

            if (!bonesByItem.TryGetValue(row.ItemPath, out List<TransformItemBoneInput> group))
            {
                group = [];
                bonesByItem[row.ItemPath] = group;
            }

            group.Add(row);
        }

        HashSet<string> itemRootPaths = new HashSet<string>(itemRoots.Select(r => r.Path), StringComparer.Ordinal);
        Dictionary<string, TransformCarrierInput> innerCarriers =
            new Dictionary<string, TransformCarrierInput>(StringComparer.Ordinal);
        foreach (TransformCarrierInput carrier in carriers)
        {
            // A carrier is nested only when its item also has a root row; without one it stays a
            // top-level row, so it is never lost.
            bool insideItem = innerItemByPath.TryGetValue(carrier.Path, out string itemRoot)
                && itemRootPaths.Contains(itemRoot);
            // Carriers that are sockets or plugs are never nested, so they keep their own kind in
            // a top-level row.
            if (insideItem && !kindByPath.ContainsKey(carrier.Path))
            {
                innerCarriers.TryAdd(carrier.Path, carrier);
            }
        }

        List<TransformObjectRow> rows = [];
        HashSet<string> listed = new HashSet<string>(StringComparer.Ordinal);
        foreach (TransformCarrierInput carrier in carriers)
        {
            // Nested carriers are skipped here because AppendItemTree lists them under their item;
            // the listed set also drops repeated carrier paths.
            if (innerCarriers.ContainsKey(carrier.Path) || !listed.Add(carrier.Path))
            {
                continue;
            }

            // A carrier that is also a socket or plug takes that kind and its removed flag, and
            // can never attach.
            rows.Add(kindByPath.TryGetValue(carrier.Path, out (string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId) entry)
                ? new TransformObjectRow(carrier.Path, entry.Kind, true, overridden.Contains(carrier.Path), false, entry.HasObject, entry.OwnedId)
                : new TransformObjectRow(carrier.Path, TransformSelectionKind.SceneObject, true, overridden.Contains(carrier.Path), carrier.CanAttach));
            AppendItemTree(carrier.Path);
        }

        // Item roots already listed only get their tree appended, which adds nothing already
        // listed; the rest follow in input order.
        foreach (TransformItemBoneInput root in itemRoots)
        {
            if (!listed.Add(root.Path))
            {
                AppendItemTree(root.Path);
                continue;
            }

            rows.Add(kindByPath.TryGetValue(root.Path, out (string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId) entry)
                ? new TransformObjectRow(root.Path, entry.Kind, false, overridden.Contains(root.Path), false, entry.HasObject, entry.OwnedId)
                : new TransformObjectRow(root.Path, TransformSelectionKind.SceneObject, false, overridden.Contains(root.Path), false));
            AppendItemTree(root.Path);
        }

        foreach (string path in overrides)
        {
            // Overrides that are anchors, sockets, plugs or excluded are left out here; sockets
            // and plugs still get their own row in the last pass.
            if (!notObjects.Contains(path)
                && !BridgeAnchorNames.IsAnchorPath(path)
                && !BridgeSocketNames.IsSocketPath(path)
                && !kindByPath.ContainsKey(path)
                && listed.Add(path))
            {
                rows.Add(new TransformObjectRow(path, TransformSelectionKind.SceneObject, false, true, false));
            }
        }

        // This pass keeps the socket and plug order built above, so owned sockets come first and
        // removed ones last.
        foreach ((string Path, TransformSelectionKind Kind, bool HasObject, Guid? OwnedId) entry in kinds)
        {
            if (listed.Add(entry.Path))
            {
                rows.Add(new TransformObjectRow(entry.Path, entry.Kind, false, overridden.Contains(entry.Path), false, entry.HasObject, entry.OwnedId));
            }
        }

        return rows;

        // Lists the item's bones beneath the item row. When bones are shown, each row's parent
        // is the nearest listed ancestor, and skipped paths pass their parent on to their
        // children. Otherwise only the carriers inside the item are listed, directly under it.
        void AppendItemTree(string itemPath)
        {
            if (!bonesByItem.TryGetValue(itemPath, out List<TransformItemBoneInput> bones))
            {
                return;
            }

            // Without bone display, only nested carriers appear, in bone order, parented to the
            // item itself.
            if (!showItemBones)
            {
                foreach (TransformItemBoneInput row in bones)
                {
                    if (innerCarriers.TryGetValue(row.Path, out TransformCarrierInput carrier)
                        && listed.Add(row.Path))
                    {
                        rows.Add(RowOf(carrier, itemPath));
                    }
                }

                return;
            }

            // Maps each visited path to the row its children should hang under, seeded with the
            // item so its direct bones sit under it.
            Dictionary<string, string> listedNearest = new Dictionary<string, string>(StringComparer.Ordinal) { [itemPath] = itemPath };
            foreach (TransformItemBoneInput bone in bones)
            {
                if (bone.IsItemRoot)
                {
                    continue;
                }

                // Falls back to the item when the parent was not visited yet, so bones listed
                // before their parent attach to the item rather than being dropped.
                string parent = listedNearest.TryGetValue(bone.ParentPath, out string above) ? above : itemPath;
                // Skipped paths pass their own parent down, so a bone below a socket hangs under
                // the socket's parent.
                if (kindByPath.ContainsKey(bone.Path) || notObjects.Contains(bone.Path)
                    || BridgeAnchorNames.IsAnchorPath(bone.Path) || BridgeSocketNames.IsSocketPath(bone.Path))
                {
                    listedNearest[bone.Path] = parent;
                }
                else if (listed.Add(bone.Path))
                {
                    listedNearest[bone.Path] = bone.Path;
                    rows.Add(innerCarriers.TryGetValue(bone.Path, out TransformCarrierInput carrier)
                        ? RowOf(carrier, parent)
                        : new TransformObjectRow(bone.Path, TransformSelectionKind.SceneObject, false, overridden.Contains(bone.Path), false, false, ParentPath: parent));
                }
                else
                {
                    // A bone already listed elsewhere still serves as parent for its children,
                    // even though no row is added here.
                    listedNearest[bone.Path] = bone.Path; // already listed elsewhere
                }
            }
        }

        TransformObjectRow RowOf(TransformCarrierInput carrier, string parentPath)
            => new TransformObjectRow(carrier.Path, TransformSelectionKind.SceneObject, true,
                overridden.Contains(carrier.Path), carrier.CanAttach, false, null, parentPath);
    }
}
