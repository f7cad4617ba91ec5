using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One driver blendshape in the Customize accordion: its live value, and the override sitting on top
/// of it (<see langword="null"/> = left at the resolved value).
/// </summary>
public sealed partial class CustomizeBlendshapeViewModel : BoundObject
{
    private bool _suppress;

    internal CustomizeBlendshapeViewModel(
        CustomizeBlendshapeSectionViewModel section,
        BlendshapeView view,
        string warningText)
    {
        Section = section;
        View = view;
        WarningText = warningText;
        CustomizationId = view.CustomizationId;
        OverrideWeight = view.OverrideWeight;
        // Suppress so the initial Weight assignment can't read as a user edit.
        _suppress = true;
        // The slider starts at the override when one exists, otherwise at the live weight.
        Weight = view.OverrideWeight ?? view.CurrentWeight;
        _suppress = false;
    }

    internal CustomizeBlendshapeSectionViewModel Section
    {
        get;
    }

    internal CustomizeBlendshapeGroupViewModel Group => Section.Group;

    internal BlendshapeView View
    {
        get;
    }

    internal Guid? CustomizationId
    {
        get;
        set;
    }

    internal double? OverrideWeight
    {
        get;
        private set;
    }

    public string Name => View.Name;

    public string WarningText
    {
        get;
    }

    public bool HasWarning => WarningText.Length > 0;

    [ObservableProperty]
    public partial double Weight
    {
        get;
        set;
    }

    /// <summary>
    /// A user edit of the weight (slider settle, numeric commit). Values within rounding of what's already in
    /// effect are programmatic echoes — the slider rewriting itself from a reload — and touch nothing.
    /// </summary>
    public void SetWeight(double weight, bool commit)
    {
        // Set while the view model writes Weight itself, so the slider echoing that write back is
        // ignored.
        if (_suppress)
        {
            return;
        }

        // Compare against the override when one exists, otherwise against the live weight the
        // slider started from.
        var inEffect = OverrideWeight ?? View.CurrentWeight;
        // A change under half a unit counts as an echo. For example, with 40 in effect, 40.3 is
        // ignored and 40.6 becomes an override.
        if (Math.Abs(weight - inEffect) < 0.5)
        {
            return;
        }

        // Clamped to 0–100 only after the echo test, so a value of 150 while 100 is in effect
        // still stores 100 and notifies the owner.
        OverrideWeight = Math.Clamp(weight, 0, 100);
        OnPropertyChanged("HasOverride");
        Group.Owner.OnBlendshapeChanged(this, commit);
    }

    /// <summary>
    /// Drops the override, back to the avatar's authored value.
    /// </summary>
    public void Reset()
    {
        // Nothing to drop: there is no override weight and no stored customization, so the owner
        // is not called.
        if (OverrideWeight is null && CustomizationId is null)
        {
            return;
        }

        OverrideWeight = null;
        _suppress = true;
        // The slider goes back to the authored weight, not the live one the row started from.
        // Suppression keeps this write from becoming a new edit.
        Weight = View.AuthorWeight;
        _suppress = false;
        OnPropertyChanged("HasOverride");
        Group.Owner.OnBlendshapeReset(this);
    }

    /// <summary>
    /// Sets the weight from code. Unlike SetWeight it skips the echo test and always commits to the
    /// owner.
    /// </summary>
    internal void ApplyWeight(double weight)
    {
        OverrideWeight = Math.Clamp(weight, 0, 100);
        _suppress = true;
        Weight = OverrideWeight.Value;
        _suppress = false;
        OnPropertyChanged("HasOverride");
        Group.Owner.OnBlendshapeChanged(this, commit: true);
    }
}

/// <summary>
/// A section of a group's shape set, collapsed by default — the set can run to a hundred shapes.
/// </summary>
public sealed partial class CustomizeBlendshapeSectionViewModel : BoundObject
{
    internal List<CustomizeBlendshapeViewModel> Shapes { get; } = new();

    private string _query = string.Empty;

    internal CustomizeBlendshapeSectionViewModel(
        CustomizeBlendshapeGroupViewModel group,
        string label,
        IReadOnlyList<BlendshapeView> shapes)
    {
        Group = group;
        // An empty section label falls back to the owner's general label, so the header is never
        // blank.
        Label = label.Length > 0 ? label : group.Owner.ShapeSectionGeneralLabel;
        foreach (var shape in shapes)
        {
            Shapes.Add(new CustomizeBlendshapeViewModel(this, shape, group.Owner.ShapeWarning(shape)));
        }
        CountLabel = group.Owner.ShapeCountLabel(Shapes.Count);
    }

    internal CustomizeBlendshapeGroupViewModel Group
    {
        get;
    }

    public string Label
    {
        get;
    }

    public string CountLabel
    {
        get;
    }

    /// <summary>
    /// The shapes the panel renders beneath the section header — EMPTY while the section is collapsed, so a
    /// section's rows exist only once its own expander opens.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<CustomizeBlendshapeViewModel> VisibleShapes
    {
        get;
        set;
    } = Array.Empty<CustomizeBlendshapeViewModel>();

    [ObservableProperty]
    public partial bool IsExpanded
    {
        get;
        set;
    }

    public Visibility SectionVisibility => _query.Length is 0 || Matches()
        ? Visibility.Visible
        : Visibility.Collapsed;

    internal void SetQuery(string query)
    {
        _query = query;
        // Only a non-empty search opens or closes a section. Clearing the search leaves each
        // section as the user left it.
        if (query.Length > 0)
        {
            IsExpanded = Matches();
        }
        // Called after the IsExpanded change, because the expanded state decides whether any rows
        // are produced.
        RefreshVisible();
        // Raised after RefreshVisible, because group visibility is read from SectionVisibility
        // right after this returns.
        OnPropertyChanged(nameof(SectionVisibility));
    }

    private bool Matches() => Label.Contains(_query, StringComparison.CurrentCultureIgnoreCase)
        || Shapes.Any(shape => shape.Name.Contains(_query, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// The rows the open section materialises: a section whose own HEADER matched shows every shape,
    /// otherwise exactly the shapes the filter passes.
    /// </summary>
    private void RefreshVisible()
    {
        if (!IsExpanded)
        {
            // A collapsed section produces no rows, which keeps large shape sets cheap until the
            // user opens one.
            VisibleShapes = Array.Empty<CustomizeBlendshapeViewModel>();
            return;
        }
        // When the label matches, the full Shapes list is handed over; otherwise a filtered copy
        // is built.
        VisibleShapes = _query.Length is 0 || Label.Contains(_query, StringComparison.CurrentCultureIgnoreCase)
            ? Shapes
            : Shapes.Where(shape => shape.Name.Contains(_query, StringComparison.CurrentCultureIgnoreCase)).ToList();
    }

    partial void OnIsExpandedChanged(bool value)
    {
        RefreshVisible();
    }
}

/// <summary>
/// One skinned mesh in the Customize accordion: its shape set, sectioned.
/// </summary>
public sealed partial class CustomizeBlendshapeGroupViewModel : BoundObject
{
    public BoundCollection<CustomizeBlendshapeSectionViewModel> Sections { get; } = new();

    internal CustomizeBlendshapeGroupViewModel(CustomizePanelViewModel owner, RendererBlendshapesView view)
    {
        Owner = owner;
        RendererPath = view.RendererPath;
        RendererName = view.RendererName;
        var count = 0;
        // The count covers every shape across sections, not the number of sections.
        foreach (var section in BlendshapeSections.Split(view.Shapes))
        {
            Sections.Add(new CustomizeBlendshapeSectionViewModel(this, section.Label, section.Shapes));
            count += section.Shapes.Count;
        }
        CountLabel = owner.ShapeCountLabel(count);
        if (Sections.Count is 1)
        {
            // One section: open it, or the group is a header over nothing but another header.
            Sections[0].IsExpanded = true;
        }
    }

    internal CustomizePanelViewModel Owner
    {
        get;
    }

    internal string RendererPath
    {
        get;
    }

    internal string RendererName
    {
        get;
    }

    public string Header => RendererName;

    public string CountLabel
    {
        get;
    }

    /// <summary>
    /// Collapsed on load; a search opens it when any of its sections matches.
    /// </summary>
    [ObservableProperty]
    public partial bool IsExpanded
    {
        get;
        set;
    }

    public Visibility GroupVisibility
    {
        get
        {
            // With an empty query the group always shows, even if it has no sections.
            if (_query.Length > 0 && !Sections.Any(s => s.SectionVisibility == Visibility.Visible))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    private string _query = string.Empty;

    internal void SetQuery(string query)
    {
        _query = query;
        foreach (var section in Sections)
        {
            // Sections must take the query first, because the expansion test and GroupVisibility
            // both read the SectionVisibility that this sets.
            section.SetQuery(query);
        }

        // A search opens the group exactly when one of its sections matches.
        if (query.Length > 0)
        {
            IsExpanded = Sections.Any(s => s.SectionVisibility == Visibility.Visible);
        }

        OnPropertyChanged(nameof(GroupVisibility));
    }

    /// <summary>
    /// Closes the group and every section — the on-load shape (one-section groups stay open: there is
    /// nothing for them to hide).
    /// </summary>
    internal void CollapseToDefault()
    {
        // The group header is closed even for a one-section group; only the section itself stays
        // open.
        IsExpanded = false;
        foreach (var section in Sections)
        {
            // A collapsed one-section group still shows its rows (there is nothing for it to hide).
            section.IsExpanded = Sections.Count is 1;
        }
    }
}

/// <summary>
/// One built-in outfit composite's shape sets: a group per skinned mesh it drives, shown next to the avatar's
/// own groups.
/// </summary>
public sealed class CustomizeBlendshapeOutfitGroupViewModel : BoundObject
{
    public CustomizeBlendshapeOutfitGroupViewModel(string header)
    {
        Header = header;
        Groups = new BoundCollection<CustomizeBlendshapeGroupViewModel>();
    }

    public string Header
    {
        get;
    }

    public BoundCollection<CustomizeBlendshapeGroupViewModel> Groups
    {
        get;
    }

    public Visibility GroupVisibility
    {
        get
        {
            // This does not check the query: an outfit with no visible group, including one with
            // no groups at all, is hidden.
            if (!Groups.Any(g => g.GroupVisibility == Visibility.Visible))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    internal void SetQuery(string query)
    {
        foreach (var group in Groups)
        {
            group.SetQuery(query);
        }

        OnPropertyChanged(nameof(GroupVisibility));
    }

    /// <summary>Closes every group and section — the accordion's on-load shape.</summary>
    internal void CollapseToDefault()
    {
        foreach (var group in Groups)
        {
            group.CollapseToDefault();
        }
    }
}
