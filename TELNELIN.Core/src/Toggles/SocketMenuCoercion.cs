using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>What a consumer does at its merge with the legacy store's
/// overrides for socket-synthesized items — built once per merge by
/// <see cref="SocketMenuEdits.PlanCoercions"/>, consumed immediately. Because a
/// coercion composes from the legacy store's entry, it disappears on its own
/// the moment the store no longer keys the path.</summary>
/// <param name="Legacy">The legacy store's entry.</param>
/// <param name="Item">The synthesized item the entry matches.</param>
/// <param name="MenuName">The MenuName the merge composes — the entry's menu
/// path moved under the item's root. Null when there is no move, or when the
/// destination is outside the item's root (see <paramref name="MoveDropped"/>).</param>
/// <param name="IconSourcePath">The store's icon path for the item.</param>
/// <param name="MenuToggleOff">Whether the store hides the item.</param>
/// <param name="MoveDropped">The move's destination is outside the item's root,
/// so the UI must surface it rather than fire.</param>
public sealed record SocketMenuCoercion(
    MenuOverride Legacy,
    BridgeMenuItem Item,
    string MenuName,
    string IconSourcePath,
    bool MenuToggleOff,
    bool MoveDropped)
{
    /// <summary>True when the store asks anything from this entry — the guard
    /// for calling sites (nothing to force when false).</summary>
    public bool HasAnyField => MenuName != null || IconSourcePath != null || MenuToggleOff;
}
