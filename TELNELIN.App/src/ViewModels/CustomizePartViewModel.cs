using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One authored part in the Customize accordion: a checkbox for the per-instance "this avatar has it" state, and
/// an eye for whether the part shows at rest — independent of each other. An override decides both on load;
/// without one the eye follows the part's authored active state.
/// </summary>
public sealed partial class CustomizePartViewModel : BoundObject
{
    private readonly CustomizePanelViewModel _owner;

    private bool _suppress;

    public PickHighlight Highlight
    {
        get;
    } = new PickHighlight();

    internal CustomizePartViewModel(CustomizePanelViewModel owner, AvatarPartView view)
    {
        _owner = owner;
        View = view;
        OverrideId = view.Override?.Id;
        // Set before the two property assignments so the change handlers skip OnPartToggled and
        // OnPartRestToggled while the row is being built from its override.
        _suppress = true;
        // Only an Exclude override leaves the checkbox unticked; no override or any other kind
        // keeps it ticked.
        IsIncluded = view.Override is not { Kind: BuiltInPartOverrideKind.Removed };
        // HideRest forces the eye shut and KeepPose forces it open; with no override or another
        // kind the eye follows the authored active state.
        RestVisible = view.Override?.Kind switch
        {
            BuiltInPartOverrideKind.RestHidden => false,
            BuiltInPartOverrideKind.RestShown => true,
            _ => view.AuthoredActive,
        };
        _suppress = false;
    }

    internal AvatarPartView View
    {
        get;
    }

    internal string Path => View.Path;

    internal Guid? OverrideId
    {
        get;
        set;
    }

    /// <summary>
    /// Bumped on every IsIncluded or RestVisible change, even suppressed ones, so a caller can
    /// compare it to tell whether the row moved on since a value was read.
    /// </summary>
    internal int StateVersion
    {
        get;
        private set;
    }

    public string Name => View.Name;

    [ObservableProperty]
    public partial bool IsIncluded
    {
        get;
        set;
    }

    [ObservableProperty]
    public partial bool RestVisible
    {
        get;
        set;
    }

    public Visibility EyeVisibility => IsIncluded ? Visibility.Visible : Visibility.Collapsed;

    public string EyeToolTip => RestVisible ? _owner.PartRestShownTip : _owner.PartRestHiddenTip;

    public string Detail
    {
        get
        {
            if (!IsIncluded)
            {
                return _owner.PartHiddenLabel;
            }

            // An unticked part always says so. A ticked part hidden at rest gets the label only
            // when no rest warning is shown, so the row never shows both.
            return RestVisible || RestWarning.Length > 0
                ? string.Empty
                : _owner.PartRestsHiddenLabel;
        }
    }

    public Visibility DetailVisibility => Detail.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    [ObservableProperty]
    public partial string RestWarning
    {
        get;
        set;
    } = string.Empty;

    public Visibility RestWarningVisibility => RestWarning.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Puts the eye back to the part's authored active state without notifying the owner.
    /// </summary>
    internal void ResetRestToAuthored()
    {
        _suppress = true;
        RestVisible = View.AuthoredActive;
        _suppress = false;
    }

    /// <summary>
    /// Drops the override: the checkbox goes back to ticked and the eye to the part's authored active state,
    /// without notifying the owner.
    /// </summary>
    internal void RevertToIncluded()
    {
        OverrideId = null;
        _suppress = true;
        IsIncluded = true;
        RestVisible = View.AuthoredActive;
        _suppress = false;
    }

    [ObservableProperty]
    public partial string CoverageWarning
    {
        get;
        set;
    } = string.Empty;

    public Visibility CoverageWarningVisibility => CoverageWarning.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    [ObservableProperty]
    public partial string SiblingNote
    {
        get;
        set;
    } = string.Empty;

    public Visibility SiblingNoteVisibility => SiblingNote.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Whether the per-piece in-game toggle button is offered for this piece.
    /// </summary>
    internal bool InGameToggleOffered
    {
        get;
        init;
    }

    public Visibility ToggleInGameVisibility => InGameToggleOffered ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty]
    public partial string? DrivenBy
    {
        get;
        set;
    }

    [ObservableProperty]
    public partial ShippedSwitchBlock? CreatorSwitch
    {
        get;
        set;
    }

    /// <summary>
    /// Why this piece can't be toggled in game on this avatar, or empty when it can.
    /// </summary>
    public string ToggleInGameWhyNot => _owner.PieceToggleWhyNot(IsIncluded, DrivenBy, CreatorSwitch);

    /// <summary>
    /// The name the in-game toggle shows for this piece.
    /// </summary>
    public string ToggleInGameName => _owner.PieceToggleName(Name);

    public Visibility RowVisibility => Matches(_searchQuery) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// An empty query matches every row, so clearing the search shows everything again.
    /// </summary>
    internal bool Matches(string query) => query.Length is 0
        || Name.Contains(query, StringComparison.CurrentCultureIgnoreCase);

    internal void SetQuery(string query)
    {
        _searchQuery = query;
        OnPropertyChanged(nameof(RowVisibility));
    }

    private string _searchQuery = string.Empty;

    partial void OnIsIncludedChanged(bool value)
    {
        // The handlers raise the derived properties before the owner is told, and raise them even
        // when suppressed, so bindings stay in step during reverts and construction.
        StateVersion++;
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(DetailVisibility));
        OnPropertyChanged(nameof(EyeVisibility));
        OnPropertyChanged(nameof(ToggleInGameWhyNot));
        // Only a user change reaches the owner; the constructor and the revert methods set
        // _suppress around their writes.
        if (!_suppress)
        {
            _owner.OnPartToggled(this);
        }
    }

    partial void OnRestVisibleChanged(bool value)
    {
        StateVersion++;
        OnPropertyChanged(nameof(EyeToolTip));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(DetailVisibility));
        if (!_suppress)
        {
            _owner.OnPartRestToggled(this);
        }
    }

    partial void OnRestWarningChanged(string value)
    {
        OnPropertyChanged(nameof(RestWarningVisibility));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(DetailVisibility));
    }

    partial void OnCoverageWarningChanged(string value)
    {
        OnPropertyChanged(nameof(CoverageWarningVisibility));
    }

    partial void OnSiblingNoteChanged(string value)
    {
        OnPropertyChanged(nameof(SiblingNoteVisibility));
    }

    partial void OnDrivenByChanged(string? value)
    {
        OnPropertyChanged(nameof(ToggleInGameWhyNot));
    }

    partial void OnCreatorSwitchChanged(ShippedSwitchBlock? value)
    {
        OnPropertyChanged(nameof(ToggleInGameWhyNot));
    }
}

/// <summary>
/// The Customize accordion's per-mesh group: every toggleable part found under one `Armature`, under one header,
/// with the attachment pickers that belong to it.
/// </summary>
public sealed class CustomizePartGroupViewModel : BoundObject
{
    private string _searchQuery = string.Empty;

    public CustomizePartGroupViewModel(string header)
    {
        Header = header;
        Parts = new BoundCollection<CustomizePartViewModel>();
        Highlight = new PickHighlight();
        Attachments = new BoundCollection<CustomizeAttachmentViewModel>();
    }

    public string Header
    {
        get;
    }

    public BoundCollection<CustomizePartViewModel> Parts
    {
        get;
    }

    public PickHighlight Highlight
    {
        get;
    }

    internal string? InstanceName
    {
        get;
        set;
    }

    /// <summary>
    /// The attachment pickers shown with this group; empty for a group without any.
    /// </summary>
    public BoundCollection<CustomizeAttachmentViewModel> Attachments
    {
        get;
    }

    public Visibility AttachVisibility => Attachments.Count > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    internal void SetAttachments(IReadOnlyList<CustomizeAttachmentViewModel> pickers)
    {
        Attachments.Clear();
        foreach (var picker in pickers)
        {
            Attachments.Add(picker);
        }

        OnPropertyChanged(nameof(AttachVisibility));
    }

    /// <summary>
    /// A group with no parts is never shown, even with an empty query, because Any over an empty
    /// list is false.
    /// </summary>
    public Visibility GroupVisibility => Parts.Any(part => part.Matches(_searchQuery))
        ? Visibility.Visible
        : Visibility.Collapsed;

    internal void SetQuery(string query)
    {
        _searchQuery = query;
        // Each part is given the query first so its own RowVisibility updates before the group
        // recomputes its visibility from the same query.
        foreach (var part in Parts)
        {
            part.SetQuery(query);
        }

        OnPropertyChanged(nameof(GroupVisibility));
    }
}
