using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One row in the nested tree rendered by the vanilla MATERIAL preset picker: either a group row or a concrete
/// preset leaf. Tri-state <see cref="IsChecked"/> uses a VM-local backing field and explicit property-changed
/// raises so group and leaf rows can propagate their state.
/// </summary>
public sealed partial class MaterialPresetPickerRowViewModel : BoundObject
{
    private const string CollapsedGlyph = "\uE76C";
    private const string ExpandedGlyph = "\uE70D";

    private readonly MaterialPresetPickerViewModel _owner;
    /// <summary>
    /// Backing field holds the state; reading children's fields directly in Aggregate avoids
    /// re-entering the property setter.
    /// </summary>
    private System.Nullable<bool> _isChecked = false;

    internal MaterialPresetPickerRowViewModel(
        MaterialPresetPickerViewModel owner,
        string label,
        MaterialPresetPickerRowViewModel? parent,
        MaterialPresetPickerLeaf? leaf,
        string path,
        bool expanded)
    {
        _owner = owner;
        Label = label;
        Parent = parent;
        Depth = parent is null ? 0 : parent.Depth + 1;
        Leaf = leaf;
        Path = path;
        IsExpanded = expanded;
    }

    public string Label { get; }

    /// <summary>How many group ancestors this row nests under (the root's direct children are depth 0) — drives <see cref="Indent"/>.</summary>
    public int Depth { get; }

    public Thickness Indent => new(Depth * 20, 0, 0, 0);

    /// <summary>The concrete preset this leaf row toggles; null for a group row.</summary>
    internal MaterialPresetPickerLeaf? Leaf { get; }

    public bool IsGroup => Leaf is null;

    internal MaterialPresetPickerRowViewModel? Parent { get; }

    internal List<MaterialPresetPickerRowViewModel> Children { get; } = [];

    /// <summary>The row's path string in the tree.</summary>
    internal string Path { get; }

    [ObservableProperty]
    public partial bool IsExpanded { get; set; }

    public string ChevronGlyph => IsGroup ? (IsExpanded ? ExpandedGlyph : CollapsedGlyph) : string.Empty;

    public Visibility ChevronVisibility => IsGroup ? Visibility.Visible : Visibility.Collapsed;

    [RelayCommand]
    private void ToggleExpand() => IsExpanded = !IsExpanded;

    /// <summary>
    /// Tri-state check box binding. Setting this on a group row is a group action: checking it, or unchecking it
    /// while it is indeterminate, checks the whole subtree; otherwise the whole subtree is cleared. Setting a leaf
    /// row's value sets only that leaf. Either way, every ancestor's aggregate is recomputed bottom-up and the owner
    /// is told once that the checked set changed.
    /// </summary>
    public System.Nullable<bool> IsChecked
    {
        get => _isChecked;
        set
        {
            // Re-entrant sets during propagation, such as a binding echoing SetState's change, are
            // dropped here.
            if (_owner.Propagating) return;
            _owner.Propagating = true;
            try
            {
                if (IsGroup)
                {
                    // An indeterminate group unchecked by the user checks everything, so a click
                    // on a partial group fills it rather than clearing it.
                    var checkAll = value == true
                        || (value == false && _isChecked is null);
                    SetSubtree(checkAll);
                }
                else
                {
                    // A null on a leaf counts as unchecked; leaves are only ever true or false.
                    SetState(value == true);
                }
                // Runs from this row upward; it recomputes this row too when it is a group.
                RecomputeUp();
            }
            finally { _owner.Propagating = false; }

            // Called after the flag is reset and only once per user change, however many rows
            // changed.
            _owner.OnRowTicksChanged();
        }
    }

    /// <summary>Sets this row's own tri-state value directly (never recursive into a group's children) and raises the change notification only on an actual value change.</summary>
    internal void SetState(System.Nullable<bool> state)
    {
        // Equal values raise nothing, which keeps the subtree walk from flooding the view with
        // notifications.
        if (_isChecked == state) return;
        _isChecked = state;
        OnPropertyChanged(nameof(IsChecked));
    }

    /// <summary>Recomputes this row's group aggregate from its current children: true when every child is true, false when every child is false, null (indeterminate) otherwise.</summary>
    private System.Nullable<bool> Aggregate()
    {
        // A group with no children reads as unchecked.
        if (Children.Count == 0) return false;

        bool anyTrue = false, allTrue = true;
        foreach (var child in Children)
        {
            // A null child counts as partly on and as not fully on, so one indeterminate child
            // makes the parent indeterminate.
            if (child._isChecked != false) anyTrue = true;
            if (child._isChecked != true) allTrue = false;
        }

        if (allTrue) return true;
        return anyTrue ? null : (System.Nullable<bool>)false;
    }

    internal void RecomputeUp()
    {
        for (var row = this; row is not null; row = row.Parent)
        {
            if (row.IsGroup)
            {
                row.SetState(row.Aggregate());
            }
        }
    }

    /// <summary>
    /// Sets this row before its children; parents are fixed up afterwards by RecomputeUp, not here.
    /// </summary>
    private void SetSubtree(bool on)
    {
        SetState(on);
        foreach (var child in Children) child.SetSubtree(on);
    }

    partial void OnIsExpandedChanged(bool value)
    {
        OnPropertyChanged(nameof(ChevronGlyph));
        // The owner is told of every expand or collapse, including the one from the constructor
        // setting IsExpanded.
        _owner.OnRowExpansionChanged(this);
    }
}
