using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

// One outfit switch's looks, while the Add-toggle sheet is open. The sheet
// edits this copy of the looks.
//
// A "look" is a swap spec, never a remembered avatar state. Every decision the
// sheet shows comes from the same functions the switch uses, called with
// Snapshot(), so the boxes and the switch cannot disagree.
public sealed class OutfitSwitchLooks
{
    // One editable copy of a look. EntryId is the look's existing entry, if any.
    public sealed class Draft(Guid? entryId, string name, HashSet<Guid> items, List<AbilityPieceTarget> pieces)
    {
        public Guid? EntryId { get; } = entryId;
        public string Name { get; set; } = name;
        public HashSet<Guid> Items { get; } = items;
        public List<AbilityPieceTarget> Pieces { get; } = pieces;
        public bool HoldsMore { get; init; }
        // What the switch already holds for this look, by item id ("N") and
        // by piece path.
        public IReadOnlySet<string> Held { get; init; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// True only for a look of exactly this one whole item with no pieces.
        /// </summary>
        public bool IsOnly(Guid item) => Pieces.Count == 0 && Items.Count == 1 && Items.Contains(item);
        public bool Holds(AbilityPieceTarget piece) =>
            Pieces.Any(p => string.Equals(p.Path, piece.Path, StringComparison.Ordinal));

        // An item and a look's own part of it do not stack.
        public void SetItem(Guid item, bool on)
        {
            // Turning an item off leaves pieces alone; turning it on drops that item's pieces, so
            // the whole item replaces them.
            if (!on) Items.Remove(item);
            else { Items.Add(item); Pieces.RemoveAll(p => p.OutfitAssetId == item); }
        }

        /// <summary>
        /// Pieces match by Path alone; a second tick of the same path adds nothing, and the stored
        /// piece is a fresh copy.
        /// </summary>
        public void SetPiece(AbilityPieceTarget piece, bool on)
        {
            if (!on) Pieces.RemoveAll(p => string.Equals(p.Path, piece.Path, StringComparison.Ordinal));
            else if (!Holds(piece))
                Pieces.Add(new AbilityPieceTarget
                {
                    OutfitAssetId = piece.OutfitAssetId,
                    Path = piece.Path,
                    DisplayName = piece.DisplayName,
                });
        }
    }

    public OutfitSwitchLooks(
        AvatarProject project,
        IReadOnlyList<OutfitSwitchItem> items,
        IReadOnlyList<OutfitSwitchLook> looks)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(looks);
        Project = project;
        Items = items;
        // Drafts copy the incoming items and pieces, so editing the sheet never changes the looks
        // passed in.
        Looks.AddRange(looks.Select(l => new Draft(l.EntryId, l.Name,
            [.. l.Items],
            [.. l.Pieces])
        {
            HoldsMore = l.HoldsMore,
            // An existing entry already holds what it names.
            Held = l.EntryId is not null
                ? new HashSet<string>(l.Items.Select(id => id.ToString("N"))
                    .Concat(l.Pieces.Select(p => p.Path)), StringComparer.Ordinal)
                : new HashSet<string>(StringComparer.Ordinal),
        }));
    }

    AvatarProject Project { get; }
    // The candidate items, in order.
    public IReadOnlyList<OutfitSwitchItem> Items { get; }
    public List<Draft> Looks { get; } = [];

    readonly Dictionary<Guid, List<AbilityPieceTarget>> _pieces = [];
    public bool PiecesKnown { get; private set; }
    public bool PiecesRead { get; private set; }

    // What reading the pieces returned - null is "couldn't read", which says
    // so rather than offering an empty list.
    public void SetPieces(IReadOnlyList<AbilityPieceTarget>? pieces)
    {
        // Read and known are split so the sheet can tell "still reading" from "read failed".
        PiecesRead = true;
        PiecesKnown = pieces is not null;
        _pieces.Clear();
        // Pieces with no item, or for an item not listed, are dropped; duplicate paths keep the
        // first.
        foreach (var p in pieces ?? [])
            if (p.OutfitAssetId is { } id && Items.Any(i => i.AssetId == id)) Add(id, p);
    }

    // The pieces read for an item, plus any a look already holds.
    public IReadOnlyList<AbilityPieceTarget> PiecesOf(Guid item)
    {
        // Each call builds a new list, so adding held pieces never touches the stored read
        // results.
        var read = _pieces.TryGetValue(item, out var p) ? [.. p] : new List<AbilityPieceTarget>();
        // Held pieces stay listable even when reading failed or missed them, so a look can still
        // untick what it already wears.
        foreach (var held in Looks.SelectMany(l => l.Pieces).Where(p => p.OutfitAssetId == item))
            if (!read.Any(p => string.Equals(p.Path, held.Path, StringComparison.Ordinal))) read.Add(held);
        return read;
    }

    /// <summary>
    /// Reasons are only given when there is nothing to show, checked in order: not read yet, read
    /// failed, then none found.
    /// </summary>
    public ReasonKey? PiecesWhyNot(Guid item) => PiecesOf(item).Count > 0 ? null :
        new(!PiecesRead ? "DisabledReason_OutfitSwitchPiecesReading"
        : !PiecesKnown ? "DisabledReason_OutfitSwitchPiecesUnknown"
        : "DisabledReason_OutfitSwitchOnePiece");

    // A look whose whole selection is this one item.
    public bool IsOwnLook(Guid item) => Looks.Any(l => l.IsOnly(item));

    // Why an item's own quick box can't be ticked: the item's own claim first,
    // then whatever holds it in the switch.
    public ReasonKey? QuickWhyNot(Guid item)
    {
        // An item that is already its own look must stay untickable-free so the box can be
        // cleared.
        if (IsOwnLook(item)) return null;
        if (Items.FirstOrDefault(i => i.AssetId == item)?.QuickClaim is { } quick) return quick;
        // Index -1 means no look in this sheet is excluded from the holder search.
        var holder = OutfitSwitch.ItemHolder(Project, Snapshot(), -1, item);
        return holder is null || !holder.InSwitch ? null : OutfitSwitchLookWhyNot.Of(holder);
    }

    public void SetOwnLook(Guid item, bool on)
    {
        // OFF means exactly this item's whole-item look, not the item's
        // presence in ANY look: removing every mention would silently delete
        // a multi-item or multi-part look too.
        if (!on) Looks.RemoveAll(l => l.IsOnly(item));
        else if (!IsOwnLook(item) && Items.FirstOrDefault(i => i.AssetId == item) is { } found)
            Looks.Add(new Draft(null, found.Name, [item], []));
    }

    // A new empty look, named so that no other look has the same name.
    public Draft AddLook(string name)
    {
        var candidate = name;
        // Names compare trimmed and case-insensitive; "Look" taken twice gives "Look 2", then
        // "Look 3", and the suffix goes on the untrimmed name.
        for (int n = 2; Looks.Any(l => string.Equals(l.Name.Trim(), candidate, StringComparison.OrdinalIgnoreCase)); n++)
            candidate = $"{name} {n}";
        var look = new Draft(null, candidate, [], []);
        Looks.Add(look);
        return look;
    }
    public void RemoveLook(Draft look) => Looks.Remove(look);

    // Why an item can't be ticked into a look; none once it is.
    public ReasonKey? ItemWhyNot(Draft look, Guid item) => !look.Items.Contains(item)
        ? Unless(look.Held.Contains(item.ToString("N")), OutfitSwitch.ItemHolder(Project, Snapshot(), Looks.IndexOf(look), item))
        : null;

    // A piece of a wholly-ticked item can't be ticked on its own; otherwise
    // whatever holds it says why not.
    public ReasonKey? PieceWhyNot(Draft look, AbilityPieceTarget piece) =>
        piece.OutfitAssetId is { } id && look.Items.Contains(id) ? new("DisabledReason_OutfitSwitchWholeInLook")
        : !look.Holds(piece) ? Unless(look.Held.Contains(piece.Path), OutfitSwitch.PieceHolder(Project, Snapshot(), Looks.IndexOf(look), piece))
        : null;

    // A tick the look already holds, by a holder outside the switch, needs no reason.
    static ReasonKey? Unless(bool held, OutfitSwitchHolder? holder) =>
        held && holder is not null && !holder.InSwitch ? null : OutfitSwitchLookWhyNot.Of(holder);

    // What stays hidden under this look.
    public IReadOnlyList<string> HiddenUnder(Draft look) =>
        OutfitSwitch.HiddenUnder(Project, Snapshot(), Looks.IndexOf(look));

    // Whether a look puts this piece on: it holds the piece, or its whole item.
    public static bool Wears(Draft look, AbilityPieceTarget piece) =>
        look.Holds(piece) || (piece.OutfitAssetId is { } id && look.Items.Contains(id));

    /// <summary>
    /// Names are trimmed here, so the switch sees "Hat " as "Hat"; this is what every decision is
    /// computed from.
    /// </summary>
    public IReadOnlyList<OutfitSwitchLook> Snapshot() =>
        [.. Looks.Select(l => new OutfitSwitchLook(l.Name.Trim(), [.. l.Items], [.. l.Pieces])
        {
            EntryId = l.EntryId,
            HoldsMore = l.HoldsMore,
        })];

    // The items any look ticks, whole or in part.
    public IReadOnlyList<Guid> HeldItems() =>
        [.. Items.Select(i => i.AssetId).Where(id =>
            Looks.Any(l => l.Items.Contains(id)
                || l.Pieces.Any(p => p.OutfitAssetId == id)))];

    // The items a look ticks WHOLE.
    public IReadOnlyList<Guid> WholeItems() =>
        [.. Items.Select(i => i.AssetId)
            .Where(id => Looks.Any(l => l.Items.Contains(id)))];

    // The listed items no look names - what you keep when you pick one.
    public IReadOnlyList<string> AlwaysWorn()
    {
        var held = HeldItems();
        return [.. Items.Where(i => !held.Contains(i.AssetId)).Select(i => i.Name)];
    }

    // What a look puts on, in the order it tells you - whole items, then the
    // named parts.
    public IReadOnlyList<string> Wearing(Draft look) =>
    [
        .. Items.Where(i => look.Items.Contains(i.AssetId)).Select(i => i.Name),
        .. Items.SelectMany(i => look.Pieces.Where(p => p.OutfitAssetId == i.AssetId))
            .Select(p => p.DisplayName.Length > 0 ? p.DisplayName : p.Path),
    ];

    // Why the sheet's primary button can't run: a look without a name, an
    // empty look, or the dialog's own reason.
    public ReasonKey? PrimaryWhyNot(bool baseOffered, bool baseTicked, int partsTicked)
    {
        // Order matters: a blank name is reported before an empty look, and both before the
        // dialog's own reason.
        if (Looks.Any(l => l.Name.Trim().Length == 0))
            return new("DisabledReason_OutfitSwitchDialogLookNameNeeded");
        // A look with nothing ticked is allowed only when it already holds more than the sheet
        // shows.
        if (Looks.FirstOrDefault(l => l.Items.Count + l.Pieces.Count == 0 && !l.HoldsMore) is { } empty)
            return new("DisabledReason_OutfitSwitchDialogLookEmptyFormat", empty.Name.Trim());
        return OutfitSwitchDialogWhyNot.Of(Looks.Count, baseOffered, baseTicked, partsTicked);
    }

    void Add(Guid item, AbilityPieceTarget piece)
    {
        if (!_pieces.TryGetValue(item, out var list)) _pieces[item] = list = [];
        if (!list.Any(p => string.Equals(p.Path, piece.Path, StringComparison.Ordinal))) list.Add(piece);
    }
}
