/*
 * One row of the selection tree. Its display data is fixed in the constructor, except that
 * IsExpanded can be changed and ParentPath can be set by an initializer. Each Visibility property
 * derives from whether a text is non-empty or a flag is set. Children holds nested rows. Signature
 * joins the row's fields into one string.
 */
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>選択物ツリーの 1 行。</summary>
public sealed class TransformObjectRowViewModel
{
    public string Path { get; }
    public BoundCollection<TransformObjectRowViewModel> Children { get; }

    public TransformObjectRowViewModel(
        string path,
        TransformSelectionKind kind,
        string displayName,
        string kindText,
        string whereText,
        string stateText,
        bool canReset,
        bool canAttach,
        bool isRemoved,
        Guid? socketId,
        bool isLocked = false,
        bool isExpanded = false)
    {
        Path = path;
        Children = new BoundCollection<TransformObjectRowViewModel>();
        IsExpanded = isExpanded;
        IsLocked = isLocked;
        Kind = kind;
        DisplayName = displayName;
        KindText = kindText;
        WhereText = whereText;
        IsRemoved = isRemoved;
        StateText = stateText;
        CanReset = canReset;
        CanAttach = canAttach;
        SocketId = socketId;
        // ParentPath defaults to empty. It is init-only, so callers can change it only in an
        // object initializer.
        ParentPath = string.Empty;
    }

    public bool IsExpanded { get; set; }
    public bool IsLocked { get; }

    /// <summary>鍵印。ロックされている時だけ見え、それ以外は Collapsed。</summary>
    public Visibility LockedVisibility => IsLocked ? Visibility.Visible : Visibility.Collapsed;

    public TransformSelectionKind Kind { get; }
    public string DisplayName { get; }
    public string KindText { get; }
    /// <summary>
    /// The text-driven visibilities read Length, so these strings are expected to be non-null. An
    /// empty string collapses the element.
    /// </summary>
    public Visibility KindVisibility => KindText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    public string WhereText { get; }
    public Visibility WhereVisibility => WhereText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    public bool IsRemoved { get; }
    public string StateText { get; }
    public Visibility StateVisibility => StateText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    public bool CanReset { get; }
    public Visibility ResetVisibility => CanReset ? Visibility.Visible : Visibility.Collapsed;
    public bool CanAttach { get; }
    public Guid? SocketId { get; }
    public string ParentPath { get; init; }

    /// <summary>
    /// Fields are separated by U+001F. IsExpanded and Children are left out, so expanding a row or
    /// changing its children does not change the signature. A null SocketId adds an empty segment.
    /// </summary>
    internal string Signature =>
        string.Join("\u001F", Path, Kind, DisplayName, KindText, WhereText,
            StateText, CanReset, CanAttach, IsRemoved, SocketId, IsLocked, ParentPath);
}
