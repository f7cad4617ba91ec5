/*
 * Builds a tree of checkable picker rows from a MaterialPresetPickerTree and keeps VisibleRows as
 * the depth-first, flattened list of rows currently shown. SetTree rebuilds under up to two root
 * groups. It carries over earlier ticks and group expansion, which are remembered by row path.
 * Setting Query opens the groups that lead to matching rows and rebuilds VisibleRows filtered to
 * those matches, their ancestors and their subtrees. Rows report back through
 * OnRowExpansionChanged and OnRowTicksChanged, and the _building flag mutes expansion callbacks
 * while the tree is built or auto-expanded. MaterialPresetTargetViewModel is a separate checkable
 * entry pairing a material with a label and an applicability flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Customization;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Flat state of the picker's visible rows: expansion and ticks mutate rows and
/// the corresponding range of <see cref="VisibleRows"/> in place, so scroll
/// position survives every toggle.
/// </summary>
public sealed class MaterialPresetPickerViewModel
{
    /// <summary>
    /// Root path segments; every row path starts with one of these, and paths are the keys of the
    /// expansion memory.
    /// </summary>
    private const string PortablePath = "portable";
    private const string ShaderOnlyPath = "shader";

    private readonly ILocalizedStrings _strings;
    private readonly ShaderFamily _family;
    private readonly List<MaterialPresetPickerRowViewModel> _roots = [];
    /// <summary>
    /// Open or closed state of each group by path, so it survives the row objects being replaced by
    /// SetTree.
    /// </summary>
    private readonly Dictionary<string, bool> _expansion = new(StringComparer.Ordinal);
    /// <summary>
    /// While true, OnRowExpansionChanged ignores rows opening or closing, leaving VisibleRows to
    /// one full rebuild afterwards.
    /// </summary>
    private bool _building;
    private string _query = string.Empty;

    public MaterialPresetPickerViewModel(ILocalizedStrings strings, ShaderFamily family)
    {
        _strings = strings;
        _family = family;
    }

    public event EventHandler? TicksChanged;

    public BoundCollection<MaterialPresetPickerRowViewModel> VisibleRows { get; } = [];

    internal bool Propagating { get; set; }

    public string Query
    {
        get => _query;
        set
        {
            var query = value ?? string.Empty;
            if (string.Equals(query, _query, StringComparison.Ordinal))
            {
                return;
            }
            _query = query;
            // Must run before RebuildVisible, or matches inside collapsed groups would be filtered
            // in but still hidden.
            ExpandMatches();
            RebuildVisible();
        }
    }

    /// <summary>
    /// Walks every row, not only visible ones, so ticks hidden by a collapsed group or the query
    /// still count; only rows whose IsChecked is exactly true are taken.
    /// </summary>
    public IEnumerable<MaterialPresetPickerLeaf> TickedLeaves =>
        AllRows()
            .Where(row => row.Leaf is not null && row.IsChecked == true)
            .Select(row => row.Leaf!);

    public IReadOnlySet<string> TickedKeys =>
        TickedLeaves.Select(leaf => leaf.Key).ToHashSet(StringComparer.Ordinal);

    public bool HasTicked => TickedLeaves.Any();

    public void SetTree(
        MaterialPresetPickerTree tree, IReadOnlySet<string> tickedKeys, bool shaderOnlyPending)
    {
        ArgumentNullException.ThrowIfNull(tree);
        ArgumentNullException.ThrowIfNull(tickedKeys);
        // Union of the current ticks and the given keys, so a rebuild never drops a tick: current
        // {a} plus given {b} gives {a, b}.
        var ticked = new HashSet<string>(TickedKeys, StringComparer.Ordinal);
        ticked.UnionWith(tickedKeys);
        // Snapshot expansion of the old groups before _roots is cleared, for Expanded to read
        // back.
        foreach (var group in AllRows().Where(row => row.IsGroup))
        {
            _expansion[group.Path] = group.IsExpanded;
        }
        _building = true;
        try
        {
            _roots.Clear();
            if (tree.Portable.Count > 0)
            {
                _roots.Add(Root(PortablePath, _strings["MaterialPreset_GroupPortable"], tree.Portable, ticked, true));
            }
            // The shader-only root is added even with no nodes when shaderOnlyPending is set.
            if (tree.ShaderOnly.Count > 0 || shaderOnlyPending)
            {
                var familyLabel = CustomizeMaterialViewModel.FamilyLabel(_family);
                var label = familyLabel.Length > 0
                    ? _strings.Format("MaterialPreset_GroupShaderOnlyFormat", familyLabel)
                    : _strings["MaterialPreset_GroupShaderOnlyUnknown"];
                // Sections under the shader-only root default to collapsed, those under the
                // portable root to expanded; a remembered state overrides either.
                _roots.Add(Root(ShaderOnlyPath, label, tree.ShaderOnly, ticked, false));
            }
            ExpandMatches();
        }
        finally
        {
            _building = false;
        }
        // Rebuilt after _building is cleared; TicksChanged fires because the union may differ from
        // the previous ticks.
        RebuildVisible();
        TicksChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void OnRowTicksChanged() =>
        TicksChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Updates only this row's span of VisibleRows, so other rows keep their places and the scroll
    /// position holds.
    /// </summary>
    internal void OnRowExpansionChanged(MaterialPresetPickerRowViewModel row)
    {
        if (_building)
        {
            return;
        }
        int rowIndex = VisibleRows.IndexOf(row);
        // A row that is not visible has no span to update.
        if (rowIndex < 0)
        {
            return;
        }
        int index = rowIndex + 1;
        // Descendants shown under a row sit contiguously right after it, because InsertVisible
        // emits rows depth-first.
        while (index < VisibleRows.Count && IsUnder(VisibleRows[index], row))
        {
            VisibleRows.RemoveAt(index);
        }
        if (row.IsExpanded)
        {
            var relevant = RelevantRows();
            foreach (var child in row.Children)
            {
                // Children are filtered against the current query just as a full rebuild would
                // filter them.
                index = InsertVisible(child, relevant, index);
            }
        }
    }

    private MaterialPresetPickerRowViewModel Root(
        string path,
        string label,
        IReadOnlyList<MaterialPresetPickerNode> nodes,
        HashSet<string> ticked,
        bool sectionsExpanded)
    {
        var root = new MaterialPresetPickerRowViewModel(this, label, null, null, path, Expanded(path, true));
        foreach (var node in nodes)
        {
            root.Children.Add(NodeRow(node, root, ticked, sectionsExpanded));
        }
        // Called once all children are attached, so it sees the complete child list.
        root.RecomputeUp();
        return root;
    }

    private MaterialPresetPickerRowViewModel NodeRow(
        MaterialPresetPickerNode node,
        MaterialPresetPickerRowViewModel parent,
        HashSet<string> ticked,
        bool expanded)
    {
        // For example, parent path "portable" and node id "body" give "portable/body", and a leaf
        // with key k below it gets "portable/body/k".
        var path = parent.Path + "/" + node.Id;
        // A label key wins; a node whose id and English label are both "__other" gets the
        // localized Other string; otherwise the English label, or the id when that is null, goes
        // through Localized with the Japanese label.
        var label = node.LabelKey is { } labelKey
            ? _strings[labelKey]
            : node.Id == "__other" && node.LabelEn == "__other"
                ? _strings["Studio_MaterialStudioSectionOther"]
                : AdvancedSectionViewModel.Localized(node.LabelEn ?? node.Id, node.LabelJa);
        var row = new MaterialPresetPickerRowViewModel(this, label, parent, null, path, Expanded(path, expanded));
        foreach (var leaf in node.Leaves)
        {
            // Leaf rows are created collapsed, and their tick comes from the merged key set.
            var leafRow = new MaterialPresetPickerRowViewModel(
                this, LeafLabel(leaf), row, leaf, path + "/" + leaf.Key, false);
            leafRow.SetState(ticked.Contains(leaf.Key));
            row.Children.Add(leafRow);
        }
        foreach (var child in node.Children)
        {
            row.Children.Add(NodeRow(child, row, ticked, expanded));
        }
        row.RecomputeUp();
        return row;
    }

    private string LeafLabel(MaterialPresetPickerLeaf leaf)
    {
        var label = leaf.LabelKey is { } labelKey
            ? _strings[labelKey]
            : AdvancedSectionViewModel.Localized(leaf.LabelEn ?? leaf.Property, leaf.LabelJa);
        // Only Tiling leaves are wrapped in the tiling format string.
        if (leaf.Kind != MaterialPresetPickerKind.Tiling)
        {
            return label;
        }
        return _strings.Format("MaterialPreset_TilingFormat", label);
    }

    private bool Expanded(string path, bool fallback) =>
        _expansion.TryGetValue(path, out var expanded) ? expanded : fallback;

    private IEnumerable<MaterialPresetPickerRowViewModel> AllRows()
    {
        // Pre-order walk: roots are pushed reversed and children right to left, so pops come out
        // in list order; roots [A, B] with A's children [a1, a2] yield A, a1, a2, B.
        var stack = new Stack<MaterialPresetPickerRowViewModel>(Enumerable.Reverse(_roots));
        while (stack.Count > 0)
        {
            var row = stack.Pop();
            yield return row;
            for (int i = row.Children.Count - 1; i >= 0; i--)
            {
                stack.Push(row.Children[i]);
            }
        }
    }

    /// <summary>
    /// Culture-aware, case-insensitive substring test on the row's label.
    /// </summary>
    private static bool Matches(MaterialPresetPickerRowViewModel row, string query) =>
        CultureInfo.CurrentCulture.CompareInfo.IndexOf(row.Label, query, CompareOptions.IgnoreCase) >= 0;

    private void ExpandMatches()
    {
        var query = _query.Trim();
        if (query.Length == 0)
        {
            return;
        }
        // Restores the previous flag rather than clearing it, because SetTree calls this while
        // already building.
        bool wasBuilding = _building;
        _building = true;
        try
        {
            foreach (var match in AllRows().Where(row => Matches(row, query)).ToList())
            {
                // The walk starts at the match itself, so a matching group opens as well as its
                // ancestors.
                for (var row = match; row is not null; row = row.Parent)
                {
                    if (row.IsGroup)
                    {
                        row.IsExpanded = true;
                    }
                }
            }
        }
        finally
        {
            _building = wasBuilding;
        }
    }

    private HashSet<MaterialPresetPickerRowViewModel>? RelevantRows()
    {
        var query = _query.Trim();
        if (query.Length == 0)
        {
            // Null means no filter, and InsertVisible then shows every row under an expanded
            // parent.
            return null;
        }
        var relevant = new HashSet<MaterialPresetPickerRowViewModel>();
        foreach (var match in AllRows().Where(row => Matches(row, query)).ToList())
        {
            // Stops at the first ancestor already in the set; the set stays closed under Parent,
            // so that ancestor's own ancestors are already in it.
            for (var ancestor = match.Parent; ancestor is not null && relevant.Add(ancestor); ancestor = ancestor.Parent)
            {
            }
            // The whole subtree goes in, so opening a matching group shows all of its children.
            AddSubtree(match, relevant);
        }
        return relevant;
    }

    private static void AddSubtree(
        MaterialPresetPickerRowViewModel row, HashSet<MaterialPresetPickerRowViewModel> into)
    {
        into.Add(row);
        foreach (var child in row.Children)
        {
            AddSubtree(child, into);
        }
    }

    private void RebuildVisible()
    {
        var relevant = RelevantRows();
        VisibleRows.Clear();
        foreach (var root in _roots)
        {
            InsertVisible(root, relevant, VisibleRows.Count);
        }
    }

    private int InsertVisible(
        MaterialPresetPickerRowViewModel row, HashSet<MaterialPresetPickerRowViewModel>? relevant, int index)
    {
        // Skipping a row also skips its entire subtree.
        if (relevant is not null && !relevant.Contains(row))
        {
            return index;
        }
        // Returns the index after the last row inserted, letting callers chain siblings in order.
        VisibleRows.Insert(index++, row);
        if (row.IsExpanded)
        {
            foreach (var child in row.Children)
            {
                index = InsertVisible(child, relevant, index);
            }
        }
        return index;
    }

    private static bool IsUnder(MaterialPresetPickerRowViewModel row, MaterialPresetPickerRowViewModel ancestor)
    {
        // Starts from the parent, so a row is never under itself.
        for (var parent = row.Parent; parent is not null; parent = parent.Parent)
        {
            if (ReferenceEquals(parent, ancestor))
            {
                return true;
            }
        }
        return false;
    }
}

public sealed partial class MaterialPresetTargetViewModel : BoundObject
{
    internal MaterialPresetTargetViewModel(
        CustomizeMaterialViewModel material, string label, bool isApplicable)
    {
        Material = material;
        Label = label;
        IsApplicable = isApplicable;
    }

    internal CustomizeMaterialViewModel Material { get; }

    public string Label { get; }

    public bool IsApplicable { get; }

    /// <summary>
    /// The generated property raises change notification for the view.
    /// </summary>
    [ObservableProperty]
    public partial bool IsChecked { get; set; }
}
