using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// <summary>Transform tab's section modeling:
/// the selection→kind derivation;
/// which sections apply to which kind;
/// the carried-plug listing;
/// the plug pick rule;
/// the Item Root breadcrumb;
/// the item carrier lookup;
/// the auto-edit target;
/// the old-format link check.
/// Pure logic.</summary>
public static class TransformPanelSections
{
    /// <summary>The selection's kind. Without a row it is a scene object when an object
    /// exists, else none. With a row the checks run in order: anchor, then socket, then plug,
    /// else bone.</summary>
    public static TransformSelectionKind KindOf(bool hasRow, bool isAnchor, bool isSocket, bool isPlug, bool hasObject)
        => !hasRow
            ? hasObject ? TransformSelectionKind.SceneObject : TransformSelectionKind.None
            : !isAnchor ? !isSocket ? !isPlug ? TransformSelectionKind.Bone : TransformSelectionKind.Plug : TransformSelectionKind.Socket : TransformSelectionKind.Anchor;

    /// <summary>Which sections apply to which kind:
    /// Anchors applies to bones and anchors;
    /// Socket applies to bones and sockets;
    /// Plug applies to sockets and plugs;
    /// every other section applies to all kinds.</summary>
    public static bool AppliesTo(TransformSection section, TransformSelectionKind kind) => section switch
    {
        TransformSection.Anchors => kind is TransformSelectionKind.Bone or TransformSelectionKind.Anchor,
        TransformSection.Socket => kind is TransformSelectionKind.Bone or TransformSelectionKind.Socket,
        TransformSection.Plug => kind is TransformSelectionKind.Socket or TransformSelectionKind.Plug,
        _ => true,
    };

    /// <summary>Every plug the object path carries. A plug counts when either holds:
    /// the path lies within the plug's owner and the plug lies beneath the path;
    /// the path is the plug's carrier but not the plug itself.
    /// Plugs without an owner are skipped. The result is distinct and sorted by path.</summary>
    public static IReadOnlyList<string> PlugsCarriedBy(string objectPath, IEnumerable<(string Path, string Owner, string Carrier)> plugs)
    {
        ArgumentNullException.ThrowIfNull(objectPath);
        ArgumentNullException.ThrowIfNull(plugs);
        // Owner prefixes end with "/" so that a sibling like "A/Bc" is not taken as lying inside
        // "A/B".
        return plugs.Where(p => p.Owner is { Length: > 0 }
                && ((objectPath.Equals(p.Owner, StringComparison.Ordinal) || objectPath.StartsWith(p.Owner + "/", StringComparison.Ordinal))
                        && p.Path.StartsWith(objectPath + "/", StringComparison.Ordinal)
                    || string.Equals(p.Carrier, objectPath, StringComparison.Ordinal) && !string.Equals(p.Carrier, p.Path, StringComparison.Ordinal)))
            .Select(p => p.Path).Distinct(StringComparer.Ordinal).OrderBy(p => p, StringComparer.Ordinal).ToList();
    }

    /// <summary>Where a plug pick resolves:
    /// the plug row when there is no item root;
    /// without an owner, the item root when the scene is not known, else the plug row;
    /// the plug row when the plug owns itself;
    /// the owner's plug row when the owner is itself a plug, else the owner as a scene object.</summary>
    public static TransformPlugPick PickFor(string plugPath, string owner, string itemRoot, bool sceneKnown, IReadOnlyCollection<string> plugPaths)
    {
        ArgumentNullException.ThrowIfNull(plugPath);
        ArgumentNullException.ThrowIfNull(plugPaths);
        TransformPlugPick plugRow = new TransformPlugPick(TransformPlugPickKind.PlugRow, plugPath);
        // An empty item root counts as none.
        string root = itemRoot is { Length: > 0 } ? itemRoot : null;
        if (root is null)
        {
            return plugRow;
        }
        if (owner is not { Length: > 0 })
        {
            // Without an owner, the item root is only the target while the scene is unknown.
            return sceneKnown ? plugRow : new TransformPlugPick(TransformPlugPickKind.SceneObject, root);
        }
        if (owner.Equals(plugPath, StringComparison.Ordinal))
        {
            return plugRow; // the plug owns itself
        }
        // An owner listed as a plug resolves to that plug's row, so picks follow a chain one step
        // only.
        return plugPaths.Contains(owner, StringComparer.Ordinal)
            ? new TransformPlugPick(TransformPlugPickKind.PlugRow, owner)
            : new TransformPlugPick(TransformPlugPickKind.SceneObject, owner);
    }

    /// <summary>The Item Root breadcrumb target. It is the plug pick's scene object when that
    /// object is set and differs from the selection. Otherwise it is the item root
    /// above.</summary>
    public static string BreadcrumbFor(string selectedPath, TransformPlugPick? plugPick, string itemRootAbove)
    {
        ArgumentNullException.ThrowIfNull(selectedPath);
        return plugPick is { Kind: TransformPlugPickKind.SceneObject, Path.Length: > 0 } owned
                && !owned.Path.Equals(selectedPath, StringComparison.Ordinal)
            ? owned.Path
            : itemRootAbove;
    }

    /// <summary>The item carrier for an object path inside the item. Candidates are the
    /// item-root carriers, other than the path itself, that lie beneath the path or are its
    /// ancestors within the item. The candidate nearest the item root wins. A tie, or no
    /// candidate at all, gives null.</summary>
    public static string ItemCarrierFor(string objectPath, string itemRoot, IEnumerable<(string Path, bool IsItemRoot)> carriers)
    {
        ArgumentNullException.ThrowIfNull(objectPath);
        ArgumentNullException.ThrowIfNull(carriers);
        // A path outside the item, or an empty root, has no carrier.
        if (itemRoot is not { Length: > 0 } root || !IsPathInItem(objectPath, root))
        {
            return null;
        }

        List<(string Path, int Nearest)> matches = [.. carriers
            .Where(c => c.IsItemRoot && !c.Path.Equals(objectPath, StringComparison.Ordinal)
                && (c.Path.StartsWith(objectPath + "/", StringComparison.Ordinal)
                    || IsPathInItem(c.Path, root) && objectPath.StartsWith(c.Path + "/", StringComparison.Ordinal)))
            .Select(c => c.Path).Distinct(StringComparer.Ordinal)
            .Select(path => (Path: path, Nearest: ItemCarrierDepth(path, root)))];
        if (matches.Count == 0)
        {
            return null;
        }

        // The shallowest candidate wins; two at the same depth are ambiguous, so null rather than
        // guessing.
        int nearest = matches.Min(m => m.Nearest);
        List<(string Path, int Nearest)> tiers = [.. matches.Where(m => m.Nearest == nearest)];
        return tiers is [var resolved] ? resolved.Path : null;
    }

    internal static bool IsPathInItem(string path, string root)
        => path.Equals(root, StringComparison.Ordinal) || path.StartsWith(root + "/", StringComparison.Ordinal);

    /// <summary>
    /// Depth counts segments below the root: with root "R", "R" is 0 and "R/a/b" is 2.
    /// </summary>
    internal static int ItemCarrierDepth(string path, string root)
        => path.Length == root.Length ? 0 : path[(root.Length + 1)..].Split('/').Length;

    /// <summary>The path to edit automatically. It is the editable path when all hold:
    /// the selection is an object;
    /// the selection is not locked to its base bone;
    /// the editable path is set and differs from the selected path.
    /// Otherwise null.</summary>
    public static string AutoEditTarget(string path, string editablePath, bool lockedToBaseBone, bool isObjectSelection)
    {
        ArgumentNullException.ThrowIfNull(path);
        return isObjectSelection && !lockedToBaseBone && editablePath is { Length: > 0 } && !editablePath.Equals(path, StringComparison.Ordinal)
            ? editablePath
            : null;
    }

    /// <summary>Whether the old-format link applies. All must hold: the attachables were read;
    /// the link is an armature link; the mechanism path is set; it is not among the listed
    /// carrier paths.</summary>
    public static bool IsOldFormatLink(bool isArmatureLink, string mechanismPath, bool attachablesRead, IEnumerable<string> listedCarrierPaths)
    {
        ArgumentNullException.ThrowIfNull(listedCarrierPaths);
        return attachablesRead && isArmatureLink
            && mechanismPath is { Length: > 0 } mechanism
            && !listedCarrierPaths.Contains(mechanism, StringComparer.Ordinal);
    }
}

/// <summary>What a plug pick targets: a plug row or a scene object.</summary>
public enum TransformPlugPickKind { PlugRow, SceneObject }

/// <param name="Path">The targeted path: the plug's own path for PlugRow.</param>
public readonly record struct TransformPlugPick(TransformPlugPickKind Kind, string Path);

/// <summary>The sections' remembered fold state per selection kind. A section that was never
/// set is expanded.</summary>
public sealed class TransformSectionFolds
{
    /// <summary>
    /// Only explicit choices are stored; anything missing reads as expanded.
    /// </summary>
    private readonly Dictionary<(TransformSelectionKind Kind, TransformSection Section), bool> _expanded = [];

    public bool IsExpanded(TransformSelectionKind kind, TransformSection section)
        => !_expanded.TryGetValue((kind, section), out bool expanded) || expanded;

    public void Set(TransformSelectionKind kind, TransformSection section, bool expanded) => _expanded[(kind, section)] = expanded;
}
