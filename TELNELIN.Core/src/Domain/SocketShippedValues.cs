using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// The character's authored Socket configuration captured as an immutable value for
/// round-trip detection: the shape the current form is compared against to decide whether an
/// overridden knob is back at its shipped value.
/// </summary>
/// <remarks>
/// <para>
/// TELNELIN-authored ("Owned") Sockets are not an override at all — the scene authored them, so
/// nothing is captured for them and nothing is ever restorable.
/// </para>
/// <para>
/// Prefers the <see cref="BridgeSocketInfo.Shipped"/> snapshot the bridge captured at load. When it
/// is absent, falls back to the live plugin state: an untouched knob reads the shipped value.
/// That fallback is exact only for a character this process has not yet written.
/// </para>
/// </remarks>
public sealed record SocketShippedValues(
    bool? Deformation,
    SocketMode? Mode,
    bool? LegacyCompatible,
    bool? MenuToggle,
    string? MenuName,
    bool? IncludeInAuto)
{
    /// <summary>
    /// Reads a character's shipped Socket values. Returns null for an TELNELIN-authored
    /// ("Owned") Sockets atom, which is not an override. Without a snapshot, the live values
    /// are read for every knob <paramref name="edit"/> does not carry; knobs it carries stay null.
    /// </summary>
    public static SocketShippedValues? From(BridgeSocketInfo scene, SocketOverride? edit)
    {
        // A null scene throws here rather than reading as "no shipped values", so callers must
        // resolve the atom first.
        ArgumentNullException.ThrowIfNull(scene);
        // Owned Sockets return null, not an all-null record, so callers can tell "not an override"
        // from "nothing known".
        if (scene.Owned) return null;

        // Sample a knob only when its edit has no value for it.
        // Socket sub-knobs are independent, so never-clicked siblings still read live.
        bool Untouched(SocketSetting setting) => edit?.Has(setting) != true;

        // The captured snapshot wins whenever present; otherwise untouched knobs read live.
        BridgeSocketShipped? b = scene.Shipped;
        // With no snapshot, a knob the edit carries stays null because the live value already
        // shows the edit, not the shipped one; a null then never matches in Matches.
        return b is null ? new SocketShippedValues(
            Untouched(SocketSetting.Deformation) ? scene.Deformation : null,
            Untouched(SocketSetting.Mode) ? FromBridge(scene.Mode) : null,
            Untouched(SocketSetting.LegacyCompatible) ? scene.LegacyCompatible : null,
            Untouched(SocketSetting.MenuToggle) ? scene.MenuToggle : null,
            Untouched(SocketSetting.MenuName) ? scene.Name : null,
            Untouched(SocketSetting.IncludeInAuto) ? scene.IncludeInAuto : null)
            : new SocketShippedValues(
                b.Deformation, FromBridge(b.Mode), b.LegacyCompatible,
                b.MenuToggle, b.MenuName, b.IncludeInAuto);
    }

    /// <summary>
    /// Whether an edit's value for <paramref name="setting"/> equals the shipped value the
    /// character was loaded with (case-sensitive for the menu name).
    /// </summary>
    public bool Matches(SocketOverride edit, SocketSetting setting)
    {
        // A null edit throws instead of counting as "no match".
        ArgumentNullException.ThrowIfNull(edit);
        // A null on either side never matches, so a knob with unknown shipped value is never
        // pruned. Menu name compares ordinally, so "Left" and "left" differ.
        return setting switch
        {
            SocketSetting.Deformation => edit.Deformation is { } v && v == Deformation,
            SocketSetting.Mode => edit.Mode is { } v && v == Mode,
            SocketSetting.LegacyCompatible => edit.LegacyCompatible is { } v && v == LegacyCompatible,
            SocketSetting.MenuToggle => edit.MenuToggle is { } v && v == MenuToggle,
            SocketSetting.MenuName => edit.MenuName is { } v && MenuName is { } m && string.Equals(m, v, StringComparison.Ordinal),
            SocketSetting.IncludeInAuto => edit.IncludeInAuto is { } v && v == IncludeInAuto,
            _ => false,
        };
    }

    /// <summary>
    /// Clears every one of <paramref name="edit"/>'s values equal to the captured shipped
    /// value; a character at the authored state prunes to nothing. Returns the number cleared.
    /// </summary>
    public int Prune(SocketOverride edit)
    {
        // The edit is changed in place; a null edit throws before anything is cleared.
        ArgumentNullException.ThrowIfNull(edit);
        int removed = 0;
        // This walks every SocketSetting value, so a new enum member needs an arm in Matches, or
        // it falls to false and is never pruned.
        foreach (var setting in Enum.GetValues<SocketSetting>())
        {
            if (!Matches(edit, setting)) continue;
            // Clear runs only after Matches is true, so a knob the edit does not carry is never
            // touched.
            edit.Clear(setting);
            removed++;
        }
        return removed;
    }

    /// <summary>
    /// The knobs the edit does not carry that are not back at their shipped value: letters in the
    /// order <c>Deformation</c> → <c>Mode</c> → <c>LegacyCompatible</c> → <c>MenuToggle</c> →
    /// <c>MenuName</c> → <c>IncludeInAuto</c>, then the separate <c>IconFile</c>.
    /// Empty when everything is restored, or for an Owned, snapshot-less or removed Socket.
    /// </summary>
    public static string Unrestored(BridgeSocketInfo scene, SocketOverride? edit)
    {
        // A null scene throws; a null edit means every knob is checked against the snapshot.
        ArgumentNullException.ThrowIfNull(scene);
        // Without a snapshot there is nothing to compare against, and a removed Socket has no
        // knobs to restore, so both give an empty string.
        if (scene.Owned || scene.Shipped is not { } shipped || edit?.Removed == true) return string.Empty;

        // A letter is added only for a knob the edit does not carry, since a carried knob is set
        // on apply anyway.
        var sb = new System.Text.StringBuilder();
        if (edit?.Deformation is null && scene.Deformation != shipped.Deformation) sb.Append('d');
        // Mode counts only when deformation is on in both the effective target (the edit, or else
        // the snapshot) and the live scene, and only when the shipped mode maps to a known value.
        if (edit?.Mode is null
            && (edit?.Deformation ?? shipped.Deformation) && scene.Deformation
            && FromBridge(shipped.Mode) is { } shippedMode
            && FromBridge(scene.Mode) != shippedMode) sb.Append('m');
        if (edit?.LegacyCompatible is null && scene.LegacyCompatible != shipped.LegacyCompatible) sb.Append('l');
        if (edit?.MenuToggle is null && scene.MenuToggle != shipped.MenuToggle) sb.Append('t');
        if (edit?.MenuName is null && !string.Equals(scene.Name, shipped.MenuName, StringComparison.Ordinal)) sb.Append('n');
        if (edit?.IncludeInAuto is null && scene.IncludeInAuto != shipped.IncludeInAuto) sb.Append('a');
        // The icon is compared by path, ordinally; the edit carries it as IconSourcePath, so any
        // source path set suppresses the 'i'.
        if (edit?.IconSourcePath is null && !string.Equals(scene.IconPath, shipped.IconPath, StringComparison.Ordinal)) sb.Append('i');
        return sb.ToString();
    }

    /// <summary>Maps the bridge's socket mode to the domain one; null when absent or unknown.</summary>
    private static SocketMode? FromBridge(BridgeSocketMode? mode) => mode switch
    {
        BridgeSocketMode.Auto => SocketMode.Auto,
        BridgeSocketMode.Hole => SocketMode.Hole,
        BridgeSocketMode.Ring => SocketMode.Ring,
        BridgeSocketMode.RingOneWay => SocketMode.RingOneWay,
        _ => null,
    };
}
