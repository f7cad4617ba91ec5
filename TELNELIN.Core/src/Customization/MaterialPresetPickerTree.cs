/*
 * Describes a two-part tree of material preset picker entries, where each node holds its own
 * leaves and nested child nodes. Leaves are flattened lazily and depth-first, with Portable nodes
 * before ShaderOnly ones, and key lookup searches that order.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELNELIN.Core.Customization;

public sealed record MaterialPresetPickerLeaf(
    string Key,
    MaterialPresetPickerKind Kind,
    string Property,
    string LabelKey,
    string LabelEn,
    string LabelJa);

public sealed record MaterialPresetPickerNode(
    string Id,
    string LabelKey,
    string LabelEn,
    string LabelJa,
    IReadOnlyList<MaterialPresetPickerLeaf> Leaves,
    IReadOnlyList<MaterialPresetPickerNode> Children)
{
    public IEnumerable<MaterialPresetPickerLeaf> AllLeaves()
    {
        foreach (MaterialPresetPickerLeaf leaf in Leaves)
        {
            yield return leaf;
        }

        // A node's own leaves are yielded before any descendant's leaves.
        foreach (MaterialPresetPickerNode child in Children)
        {
            foreach (MaterialPresetPickerLeaf leaf in child.AllLeaves())
            {
                yield return leaf;
            }
        }
    }
}

public sealed record MaterialPresetPickerTree(
    IReadOnlyList<MaterialPresetPickerNode> Portable,
    IReadOnlyList<MaterialPresetPickerNode> ShaderOnly)
{
    public IEnumerable<MaterialPresetPickerLeaf> AllLeaves() =>
        Portable.Concat(ShaderOnly).SelectMany(node => node.AllLeaves());

    /// <summary>
    /// Matches keys by ordinal, case-sensitive comparison and returns null if nothing matches; with
    /// duplicate keys the first in AllLeaves order wins.
    /// </summary>
    public MaterialPresetPickerLeaf? Find(string key) =>
        AllLeaves().FirstOrDefault(leaf => string.Equals(leaf.Key, key, System.StringComparison.Ordinal));
}
