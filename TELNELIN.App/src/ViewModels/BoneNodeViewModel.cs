using System;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Bridge;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One bone in the scene tree.
/// <para>
/// <see cref="IsExpanded"/> is a plain property: it raises no change notification.
/// </para>
/// </summary>
public sealed partial class BoneNodeViewModel : BoundObject
{
    public BoundCollection<BoneNodeViewModel> Children { get; } = new();

    internal BoneNodeViewModel(BridgeBone bone, string roleLabel, bool expanded,
        bool edited, Guid? anchorId = null, bool socket = false, Guid? socketId = null,
        bool plug = false)
    {
        Bone = bone; RoleLabel = roleLabel; IsExpanded = expanded; IsEdited = edited;
        AnchorId = anchorId;
        // A socket id alone marks the row as a socket, even when socket is false.
        IsSocket = socket || socketId != null;
        SocketId = socketId;
        IsPlug = plug;
    }

    /// <summary>
    /// Lets a refreshed skeleton rename the row in place.
    /// </summary>
    public BridgeBone Bone
    {
        // The setter assumes value is never null; field is null only on the first set from the
        // constructor.
        get; internal set
        {
            // Only Name raises a change; Path is not re-raised, so a moved bone with the same name
            // keeps its old path in bindings.
            bool pathChanged = !string.Equals(field?.Name, value.Name, StringComparison.Ordinal);
            field = value;
            if (pathChanged) OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>The anchor this row serves, when it is one.</summary>
    public Guid? AnchorId { get; }

    /// <summary>True on an anchor row.</summary>
    public bool IsAnchor => AnchorId is not null;

    public bool IsSocket { get; }
    public Guid? SocketId { get; }

    /// <summary>True on a socket this app added (it has a socket id); a shipped socket has none.</summary>
    public bool IsOwnedSocket => SocketId is not null;
    public Visibility SocketGlyphVisibility => IsSocket ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>True on the plug row only.</summary>
    public bool IsPlug { get; }
    public Visibility PlugGlyphVisibility => IsPlug ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// True while a handed pair sits on this row.
    /// </summary>
    [ObservableProperty] private bool _isCarried;
    public Visibility CarriedVisibility => IsCarried ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// True while the attachment on this row is removed; shown as a socket or a plug marker.
    /// </summary>
    [ObservableProperty] private bool _isRemoved;
    /// <summary>
    /// A removed row shows exactly one marker: the plug one on the plug row, the socket one on
    /// every other row.
    /// </summary>
    public Visibility SocketRemovedVisibility => IsRemoved && !IsPlug ? Visibility.Visible : Visibility.Collapsed;
    public Visibility PlugRemovedVisibility => IsRemoved && IsPlug ? Visibility.Visible : Visibility.Collapsed;

    public string Name => Bone.Name;
    public string Path => Bone.Path;
    public string RoleLabel { get; }
    public Visibility RoleVisibility => RoleLabel.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Written by the tree control and read back when the tree is rebuilt, so expansion survives a
    /// refresh without notifications.
    /// </summary>
    public bool IsExpanded { get; set; }

    /// <summary>True when the bone differs from stock.</summary>
    [ObservableProperty] private bool _isEdited;
    public Visibility EditedVisibility => IsEdited ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Each Visibility property is computed, so its source's change hook must raise it or the glyph
    /// stays stale.
    /// </summary>
    partial void OnIsCarriedChanged(bool value) => OnPropertyChanged(nameof(CarriedVisibility));

    partial void OnIsRemovedChanged(bool value)
    {
        OnPropertyChanged(nameof(SocketRemovedVisibility));
        OnPropertyChanged(nameof(PlugRemovedVisibility));
    }

    partial void OnIsEditedChanged(bool value) => OnPropertyChanged(nameof(EditedVisibility));
}
