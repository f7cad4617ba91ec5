using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// One node of the avatar menu tree: a submenu or an entry, with its
/// toggle, override and socket decorations.
/// </summary>
public sealed class MenuTreeNode
{
    public required string Path { get; init; }

    public required string Name { get; init; }

    public bool IsMenu { get; init; }

    public AbilityToggle? Toggle { get; internal set; }

    public BridgeMenuItem? Item { get; internal set; }

    public MenuOverride? Override { get; internal set; }

    public SocketOverride? SocketOverride { get; internal set; }

    public Socket? OwnedSocket { get; internal set; }

    /// <summary>Whether the node's menu item comes from a socket.</summary>
    public bool IsSocket => Item is not null && string.Equals(Item.Source, "socket", StringComparison.Ordinal);

    /// <summary>The socket's component path, or <c>null</c> when the node is not a socket.</summary>
    public string? SocketPath => IsSocket ? Item!.ComponentPath : null;

    /// <summary>
    /// False for every non-socket node, since SocketPath is then null.
    /// </summary>
    public bool IsOwnedSocketPath => BridgeSocketNames.IsSocketPath(SocketPath);

    /// <summary>
    /// Whether the socket's menu entry is hidden: the owned socket has its
    /// menu toggle off, or the socket override turns it off.
    /// </summary>
    public bool SocketMenuHidden => OwnedSocket is { MenuToggle: false } || SocketOverride?.MenuToggle == false;

    /// <summary>
    /// Set by the tree builder; the node's own override may still show it as visible.
    /// </summary>
    public bool HiddenByAncestor { get; internal set; }

    public IReadOnlyList<MenuTreeNode> Children => ChildList;

    /// <summary>
    /// Children exposes this list read-only; only this assembly appends to it.
    /// </summary>
    internal List<MenuTreeNode> ChildList { get; } = [];
}
