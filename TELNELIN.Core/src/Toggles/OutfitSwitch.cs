using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// The outfit switch: a page of ordinary toggles that share one exclusive tag, so that one Look
/// (a set of worn items and pieces) is on at a time. It may hold a base clothing entry beside the
/// Looks, which carries the built-in parts the outfits hide.
///
/// It is made of ordinary <see cref="AbilityToggle"/>s, not of a kind of its own, and is told
/// apart only by <see cref="ExclusiveTag"/>.
/// </summary>
public static class OutfitSwitch
{
    /// <summary>The tag that makes a toggle an entry of the switch.</summary>
    public const string ExclusiveTag = "TELNELINOutfitSwitch";

    public const int KeepProtocolMinor = 162;

    /// <summary>The worn items a switch can use, each once.</summary>
    public static IReadOnlyList<AppliedOutfit> Candidates(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // When an asset is worn more than once, its first worn instance stands for it.
        return
        [
            .. project.AppliedOutfits
                .Where(o => o.Category is null or AssetCategory.Outfit or AssetCategory.Base or AssetCategory.Body)
                .DistinctBy(o => o.AssetId),
        ];
    }

    /// <summary>Whether a worn item can begin a Look of its own: one without a category, or an
    /// outfit.</summary>
    public static bool StartsAsOwnLook(AppliedOutfit item)
    {
        ArgumentNullException.ThrowIfNull(item);
        return item.Category is null or AssetCategory.Outfit;
    }

    /// <summary>Whether worn items could make a switch now, with at least two to wear or one
    /// already made.</summary>
    public static bool CanOffer(AvatarProject project)
        => Candidates(project).Count >= 2 || HasSwitch(project);

    /// <summary>Whether the wardrobe should offer the switch: two worn items that can begin a
    /// Look of their own, or a switch already made.</summary>
    public static bool WardrobeOffers(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return Candidates(project).Count(StartsAsOwnLook) >= 2 || HasSwitch(project);
    }

    /// <summary>Whether the project has an outfit switch - told apart by the exclusive tag.</summary>
    public static bool HasSwitch(AvatarProject project) => Entries(project).Count > 0;

    /// <summary>The switch's toggles: the toggles that carry its exclusive tag.</summary>
    public static IReadOnlyList<AbilityToggle> Entries(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return [.. project.Toggles.Where(IsEntry)];
    }

    /// <summary>The outfits one switch entry shows: its whole items and the items its pieces
    /// belong to.</summary>
    public static IReadOnlySet<Guid> EntryOutfits(AbilityToggle entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return entry.TargetAssetIds
            .Concat(entry.PieceTargets.Where(p => p.OutfitAssetId is not null)
                .Select(p => p.OutfitAssetId!.Value))
            .ToHashSet();
    }

    /// <summary>Every outfit a Look shows, by whole item or by piece, as
    /// <see cref="EntryOutfits"/> reads it. The base clothing's outfits stay out.</summary>
    public static IReadOnlySet<Guid> OutfitsInSwitch(AvatarProject project) =>
        Entries(project)
            .Where(t => t.Kind == ToggleKind.Toggle && t.SwitchRole != OutfitSwitchRole.BaseClothing)
            .SelectMany(EntryOutfits)
            .ToHashSet();

    /// <summary>Just the items a Look shows through its TargetAssetIds. The base clothing's
    /// items stay out.</summary>
    public static IReadOnlySet<Guid> WholeItemsInSwitch(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return Entries(project)
            .Where(t => t.Kind == ToggleKind.Toggle && t.SwitchRole != OutfitSwitchRole.BaseClothing)
            .SelectMany(t => t.TargetAssetIds)
            .ToHashSet();
    }

    /// <summary>Whether the switch has a base clothing entry.</summary>
    public static bool HasBaseClothingEntry(AvatarProject project)
        => BaseClothingEntry(Entries(project)) is not null;

    /// <summary>The ordinary toggle outside the switch that shows this item, if there is one,
    /// and whether it shows that item alone - one item, its pieces all of that item and no
    /// hue - so that it can be adopted as a Look.</summary>
    public static OutfitSwitchClaim? ClaimOf(AvatarProject project, Guid assetId)
    {
        ArgumentNullException.ThrowIfNull(project);
        var owners = project.Toggles.Where(t => !IsEntry(t) && t.Kind == ToggleKind.Toggle
            && t.TargetAssetIds.Contains(assetId)).ToList();
        // This looks only at ordinary toggles outside the switch.
        if (owners.Count == 0) return null;
        var toggle = owners[0];
        // The toggle is adoptable only when it is the sole holder and shows just this item, with
        // no pieces of other items and no hues.
        var alone = owners.Count == 1 && toggle.TargetAssetIds.Count == 1
            && toggle.PieceTargets.All(p => p.OutfitAssetId == assetId)
            && toggle.HueRendererPaths.Count == 0;
        return new OutfitSwitchClaim(toggle, alone);
    }

    /// <summary>The built-in parts, removed or shown at rest, whose latest wear before them was
    /// one of the given outfits - owned by no outfit, picked by no toggle outside the switch,
    /// and settleable under the coverage (<see cref="CanSettle"/>).</summary>
    public static IReadOnlyList<BuiltInPartOverride> HiddenBaseParts(
        AvatarProject project, IReadOnlyCollection<Guid> outfitAssetIds,
        IReadOnlyDictionary<string, PieceCoverage>? coverage = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(outfitAssetIds);
        // A part that any toggle outside the switch holds as a piece is left to that toggle.
        var pickedElsewhere = project.Toggles.Where(t => !IsEntry(t)).SelectMany(t => t.PieceTargets)
            .Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        // Only items that replace the look (uncategorised, outfit or avatar) can be the wear that
        // covered a part. Body items cannot.
        var replacing = project.AppliedOutfits.Where(o => o.Category is null or AssetCategory.Outfit or AssetCategory.Base).ToList();
        return
        [
            .. project.BuiltInOverrides.Where(o => o.Kind is BuiltInPartOverrideKind.Removed or BuiltInPartOverrideKind.RestShown
                && OutfitOwnership.Owner(project, o.Path) is null && !pickedElsewhere.Contains(o.Path)
                && LatestWearBefore(replacing, o.CreatedAt) is { } covering
                && outfitAssetIds.Contains(covering.AssetId)
                && CanSettle(project, o.Path, coverage)),
        ];
    }

    /// <summary>The pieces the base clothing ships - its explicit targets, then the hidden base
    /// parts (<see cref="HiddenBaseParts"/>) it does not name yet.</summary>
    public static IReadOnlyList<AbilityPieceTarget> BaseClothingPieces(
        AvatarProject project, IReadOnlyCollection<Guid> outfitAssetIds,
        IReadOnlyDictionary<string, PieceCoverage>? coverage = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        var explicitPieces = BaseClothingEntry(Entries(project))?.PieceTargets
            ?? new List<AbilityPieceTarget>();
        var paths = explicitPieces.Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        return
        [
            .. explicitPieces, .. HiddenBaseParts(project, outfitAssetIds, coverage)
                .Where(p => !paths.Contains(p.Path))
                .Select(p => new AbilityPieceTarget { Path = p.Path, DisplayName = p.PartName }),
        ];
    }

    /// <summary>The parts the switch ships (<see cref="BuiltInPartOverride.ShippedByOutfitSwitch"/>),
    /// and, when <c>planning</c>, every removed part no outfit owns.</summary>
    public static IReadOnlySet<string> LiftedParts(
        AvatarProject project, bool planning = false)
    {
        ArgumentNullException.ThrowIfNull(project);
        return project.BuiltInOverrides
            .Where(o => o.ShippedByOutfitSwitch
                || (planning && o.Kind is BuiltInPartOverrideKind.Removed
                    && OutfitOwnership.Owner(project, o.Path) is null))
            .Select(o => o.Path).ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>Whether any of the hidden base parts the base clothing would take is a
    /// <see cref="BuiltInPartOverrideKind.Removed"/> one.</summary>
    public static bool BaseClothingShipsRemovedParts(
        AvatarProject project, IReadOnlyCollection<Guid> outfitAssetIds,
        IReadOnlyDictionary<string, PieceCoverage>? coverage = null)
        => HiddenBaseParts(project, outfitAssetIds, coverage)
            .Any(p => p.Kind == BuiltInPartOverrideKind.Removed);

    /// <summary>Which Look is on by default: the index of the chosen Look, -1 for the base
    /// clothing, else the first planned Look, or null when there is none.</summary>
    public static int? DefaultLook(AvatarProject project,
        IReadOnlyList<OutfitSwitchLook> looks, bool includeBaseClothing)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(looks);
        var plan = Plan(project, looks);
        var pick = DefaultRow(project, plan, includeBaseClothing);
        // -1 stands for the base clothing. An index is given only when the chosen Look object is
        // in the list given.
        int? point = pick is { Base: false, Row: { } row }
            ? IndexOf(looks, row.Look)
            : includeBaseClothing ? -1 : plan.Count > 0 ? IndexOf(looks, plan[0].Look) : null;
        return point;
    }

    /// <summary>A project's switch read back as Looks - each entry's offered items and pieces.</summary>
    public static IReadOnlyList<OutfitSwitchLook> CurrentLooks(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var offered = Offered(project);
        return
        [
            .. Entries(project)
                .Where(e => e.Kind == ToggleKind.Toggle && e.SwitchRole != OutfitSwitchRole.BaseClothing)
                .Select(e => new OutfitSwitchLook(e.Name,
                    [.. e.TargetAssetIds.Where(offered.Contains)],
                    [.. OfferedPieces(e, offered).Select(CopyOf)])
                {
                    EntryId = e.Id,
                    HoldsMore = HoldsMore(project, e),
                }),
        ];
    }

    /// <summary>What holds an item already - another Look, or a toggle outside the switch -
    /// returned as the holder's name. Null when no one holds it.</summary>
    public static OutfitSwitchHolder? ItemHolder(AvatarProject project,
        IReadOnlyList<OutfitSwitchLook> looks, int self, Guid assetId)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(looks);
        for (var i = 0; i < looks.Count; i++)
        {
            if (i == self) continue;
            if (looks[i].Items.Contains(assetId)
                || looks[i].Pieces.Any(p => p.OutfitAssetId == assetId))
                return new OutfitSwitchHolder(looks[i].Name, true);
        }
        // Only ordinary toggles outside the switch are checked. Other Looks were checked above.
        var holder = Outside(project).FirstOrDefault(t => t.TargetAssetIds.Contains(assetId));
        return holder is null ? null : new OutfitSwitchHolder(holder.Name, false);
    }

    /// <summary>What holds a piece already, as <see cref="ItemHolder"/> does of an item - a Look
    /// or outside toggle holding its item, or a piece on a nested path.</summary>
    public static OutfitSwitchHolder? PieceHolder(AvatarProject project,
        IReadOnlyList<OutfitSwitchLook> looks, int self, AbilityPieceTarget piece)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(looks);
        ArgumentNullException.ThrowIfNull(piece);
        for (var i = 0; i < looks.Count; i++)
        {
            if (i == self) continue;
            if ((piece.OutfitAssetId is { } pieceId && looks[i].Items.Contains(pieceId))
                || looks[i].Pieces.Any(p => Nested(p.Path, piece.Path)))
                return new OutfitSwitchHolder(looks[i].Name, true);
        }
        var holder = Outside(project).FirstOrDefault(t =>
            t.PieceTargets.Any(p => Nested(p.Path, piece.Path))
            || (piece.OutfitAssetId is { } id && t.TargetAssetIds.Contains(id)));
        return holder is null ? null : new OutfitSwitchHolder(holder.Name, false);
    }

    /// <summary>
    /// The Looks become one switch: toggles sharing a page and one exclusive tag. Existing
    /// entries are kept and reshaped, a toggle that shows an item alone may be adopted, new Looks
    /// become new toggles, and entries no Look keeps are released. The base clothing takes the
    /// hidden base parts when asked for, and exactly one entry ends up on by default.
    ///
    /// Throws before anything changes when there are fewer than two entries, or when two Looks
    /// hold the same item or piece.
    /// </summary>
    public static OutfitSwitchResult Apply(AvatarProject project, OutfitSwitchRequest request)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(request);
        // With no Looks given, each requested outfit becomes a Look of one whole item.
        var plan = Plan(project, request.Looks ?? [.. request.Outfits.Select(o =>
            OutfitSwitchLook.Whole(o.AssetId, o.Name))]);
        var union = Wanted(plan);
        // Only the parts the request still ticks for the base clothing
        IReadOnlyList<BuiltInPartOverride> hit = request.IncludeBaseClothing ? [.. HiddenBaseParts(project, union, request.Coverage)
            .Where(p => request.BaseParts?.Contains(p.Path) ?? true)] : Array.Empty<BuiltInPartOverride>();
        var baseBefore = BaseClothingEntry(Entries(project));
        // The base clothing is kept when it gets new parts, or when it already holds a part that
        // is still ticked.
        var baseClothingNow = request.IncludeBaseClothing
            && (hit.Count > 0 || (baseBefore is not null
                && baseBefore.PieceTargets.Any(p => request.BaseParts?.Contains(p.Path) ?? true)));
        // One Look plus the base clothing counts as two, so it is enough. Two Looks are enough
        // without the base clothing. A single Look alone throws.
        if (plan.Count + (baseClothingNow ? 1 : 0) < 2)
            throw new ToggleException(ToggleError.OutfitSwitchTooFew,
                "the outfit switch needs two entries: two Looks, or one and the base clothing");
        // This must run before the release loop below, so that a refusal leaves the project
        // untouched.
        RefuseShared(project, plan);
        var pick = DefaultRow(project, plan, baseClothingNow);
        // This is taken before anything is released or reshaped. SettleLeftPieces at the end can
        // then put back the remembered rest of pieces that no Look holds any more.
        var heldBefore = Entries(project).Where(e => e.Kind == ToggleKind.Toggle)
            .SelectMany(e => ItemPieces(e)).ToList();
        var offered = Offered(project);
        // This is compared by identity, not by any value equality the toggle type may define.
        var kept = plan.Select(r => r.Entry).OfType<AbilityToggle>()
            .ToHashSet<object>(ReferenceEqualityComparer.Instance);
        // Entries no Look keeps are released, and the base clothing when it is not wanted now
        var forgotten = 0;
        var leftover = new List<AbilityPieceTarget>();
        foreach (var toggle in Entries(project).Where(e => e.Kind == ToggleKind.Toggle))
        {
            // A base clothing entry stays only while the base clothing is wanted now. Any other
            // entry stays only when a plan row kept it. Adopted entries handed back go through
            // Release below, not deletion.
            if (toggle.SwitchRole == OutfitSwitchRole.BaseClothing ? baseClothingNow : kept.Contains(toggle)) continue;
            // An adopted toggle goes back to being ordinary and keeps its pieces. Only the
            // switch's memory of their rest is dropped, and their current rest is left as it is.
            if (toggle.SwitchRole == OutfitSwitchRole.Adopted) leftover.AddRange(ItemPieces(toggle));
            Release(project, toggle);
            forgotten++;
        }
        ForgetSwitchRests(project, leftover);
        var entries = Entries(project);
        // The switch keeps the page of its first existing entry. A new folder is made or reused
        // only when no entry is left.
        var (folder, created) = entries.Count > 0
            ? (entries[0].Page, (AbilityToggle?)null) : CreateFolder(project, request.MenuName);
        // Renamed entries first step aside under a unique placeholder, so they can swap names
        var clones = plan.Where(r => r.Explicit && r.Entry is not null && r.Look.Name.Trim().Length > 0
            && !string.Equals(r.Look.Name.Trim(), r.Entry!.Name, StringComparison.Ordinal)).ToList();
        // Two renamed entries may be swapping names, for example A→B and B→A. Each first takes a
        // placeholder built from a control character and its own id, which no chosen name can
        // match. Then no renamed entry still holds a name another one wants, and UniqueName does
        // not fall back to "B 2".
        foreach (var row in clones) row.Entry!.Name = "\x01" + row.Entry.Id.ToString("N");
        // Second pass: every renamed entry now has its placeholder, so each gets its wanted name.
        // A numbered name is used only if a toggle outside this rename set already holds the plain
        // one.
        foreach (var row in clones) row.Entry!.Name = UniqueName(project, row.Entry.Page,
            row.Look.Name.Trim(), row.Entry);
        int addedCount = 0, adoptedCount = 0;
        var ended = new Dictionary<PlanRow, AbilityToggle>(ReferenceEqualityComparer.Instance);
        foreach (var row in plan)
        {
            if (row.Entry is { } look)
            {
                if (row.Explicit) Reshape(project, look, row, offered);
                ended[row] = look;
                continue;
            }
            if (row.Adopt is { } adopted)
            {
                // An adopted toggle moves into the switch folder under a name unique there. It
                // keeps its name when it is already on that page.
                if (!string.Equals(adopted.Page, folder, StringComparison.Ordinal))
                {
                    adopted.Name = UniqueName(project, folder, adopted.Name, adopted);
                    adopted.Page = folder;
                }
                adopted.ExclusiveTag = ExclusiveTag;
                adopted.SwitchRole = OutfitSwitchRole.Adopted;
                ended[row] = adopted;
                // adoptedCount counts adopted toggles; addedCount counts newly made entries.
                adoptedCount++;
                continue;
            }
            var toggle = new AbilityToggle
            {
                Name = UniqueName(project, folder, row.Look.Name),
                Page = folder,
                Kind = ToggleKind.Toggle,
                Saved = true,
                TargetAssetIds = [.. row.Items],
                PieceTargets = [.. row.Pieces.Select(CopyOf)],
                ExclusiveTag = ExclusiveTag,
                SwitchRole = OutfitSwitchRole.Outfit,
            };
            project.Toggles.Add(toggle);
            ended[row] = toggle;
            addedCount++;
        }
        var baseEntry = BaseClothingEntry(Entries(project));
        if (baseClothingNow)
        {
            if (baseEntry is null)
            {
                baseEntry = new AbilityToggle
                {
                    Name = UniqueName(project, folder, request.BaseClothingName), Page = folder,
                    Kind = ToggleKind.Toggle, Saved = true, ExclusiveTag = ExclusiveTag,
                    SwitchRole = OutfitSwitchRole.BaseClothing,
                };
                project.Toggles.Add(baseEntry);
                addedCount++;
            }
            // Pieces no longer ticked leave the base clothing, their rest hidden again
            var stale = baseEntry.PieceTargets
                .Where(p => !(request.BaseParts?.Contains(p.Path) ?? true)).ToList();
            foreach (var targetPiece in stale)
            {
                baseEntry.PieceTargets.Remove(targetPiece);
                var override_ = project.BuiltInOverrides.FirstOrDefault(
                    o => string.Equals(o.Path, targetPiece.Path, StringComparison.Ordinal));
                // Only a rest the user showed is hidden again. A part the switch shipped is turned
                // back by RevertShippedParts instead.
                if (override_ is not null && override_.Kind == BuiltInPartOverrideKind.RestShown
                    && !override_.ShippedByOutfitSwitch)
                {
                    override_.Kind = BuiltInPartOverrideKind.RestHidden;
                    project.BuiltInsRevision++;
                }
            }
            // Parts the base clothing already names are not added twice.
            var held = baseEntry.PieceTargets.Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
            baseEntry.PieceTargets = [.. baseEntry.PieceTargets,
                .. hit.Where(p => !held.Contains(p.Path))
                   .Select(p => new AbilityPieceTarget { Path = p.Path, DisplayName = p.PartName }),
            ];
            var removedHit = false;
            // hit was taken before any override changed, so Removed here means removed before this
            // call.
            foreach (var override_ in hit.Where(p => p.Kind == BuiltInPartOverrideKind.Removed))
            {
                // Removed parts the base clothing takes become hidden at rest, shipped by the switch
                override_.Kind = BuiltInPartOverrideKind.RestHidden;
                override_.ShippedByOutfitSwitch = true;
                removedHit = true;
            }
            // The revision is raised once, however many parts changed.
            if (removedHit) project.BuiltInsRevision++;
        }
        // This runs after every entry is made and the base clothing is filled, so HeldParts sees
        // the new Looks' roots and base pieces.
        HideCoveringSwitches(project, request.Coverage);
        // A chosen row maps to the toggle it ended as. With no pick, the base clothing is used,
        // then the first row. The check above makes sure plan[0] or a base entry exists: with an
        // empty plan the count would be at most 1, and Apply would already have thrown.
        var picked = pick?.Row is { } chosen ? ended[chosen] : baseEntry ?? ended[plan[0]];
        // Exactly one entry ends on by default. Every other entry, the base clothing included, is
        // turned off.
        foreach (var toggle in Entries(project).Where(e => e.Kind == ToggleKind.Toggle))
            toggle.DefaultOn = ReferenceEquals(toggle, picked);
        // Settling runs before RevertShippedParts so that part rests are final before shipped
        // parts and tracked hides are checked against what is still held.
        SettleLeftPieces(project, heldBefore, LeftRest.Restore);
        RevertShippedParts(project);
        return new OutfitSwitchResult(created, folder, addedCount, adoptedCount, forgotten, Entries(project));
    }

    // One row per Look. A Look naming an existing entry, or one that is more than a single whole
    // item, is explicit: its worn items and pieces are kept as given. A single whole item is
    // matched to an unclaimed entry showing just that item, else to an adoptable toggle outside
    // the switch, else it becomes a new toggle.
    private static List<PlanRow> Plan(AvatarProject project, IReadOnlyList<OutfitSwitchLook> looks)
    {
        var worn = Offered(project);
        var entries = Entries(project).Where(e => e.Kind == ToggleKind.Toggle
            && e.SwitchRole != OutfitSwitchRole.BaseClothing).ToList();
        var matched = new Dictionary<OutfitSwitchLook, AbilityToggle>(ReferenceEqualityComparer.Instance);
        foreach (var look in looks)
        {
            if (look.EntryId is not { } id) continue;
            // An entry named by two Looks goes to the first one. The second is not quick because
            // it has an EntryId, so it becomes an explicit row with no entry, and a new toggle is
            // made for it.
            if (entries.FirstOrDefault(e => e.Id == id) is { } entry && !matched.ContainsValue(entry))
                matched[look] = entry;
        }
        var claimed = matched.Values.ToHashSet<object>(ReferenceEqualityComparer.Instance);
        var plan = new List<PlanRow>();
        foreach (var look in looks)
        {
            if (!matched.TryGetValue(look, out var explicitEntry) && IsQuick(look))
            {
                var item = look.Items[0];
                // An unworn item, or one an earlier row already holds, drops this quick Look from
                // the plan.
                if (worn.Contains(item) && !plan.Any(r => r.Outfits.Contains(item)))
                {
                    // An entry matches only when the worn items it shows are exactly this one
                    // item. Items it shows that are not worn are ignored.
                    var matchedEntry = entries.FirstOrDefault(e => !claimed.Contains(e)
                        && EntryOutfits(e).Where(worn.Contains).ToHashSet().SetEquals([item]));
                    if (matchedEntry is not null)
                    {
                        claimed.Add(matchedEntry);
                        plan.Add(new PlanRow(look, matchedEntry, null, false,
                            [.. matchedEntry.TargetAssetIds.Where(worn.Contains)],
                            OfferedPieces(matchedEntry, worn)));
                        continue;
                    }
                    if (ClaimOf(project, item) is { } claim)
                    {
                        // When the item is held by a toggle that shows more than it, the Look is
                        // left out rather than taking the item from that toggle.
                        if (!claim.Adoptable) continue;
                        plan.Add(new PlanRow(look, null, claim.Toggle, false,
                            [.. claim.Toggle.TargetAssetIds.Where(worn.Contains)],
                            OfferedPieces(claim.Toggle, worn)));
                        continue;
                    }
                    // A new toggle will be made for this row.
                    plan.Add(new PlanRow(look, null, null, false, [item], Array.Empty<AbilityPieceTarget>()));
                }
                continue;
            }
            var items = look.Items.Where(worn.Contains).Distinct().ToList();
            var pieces = look.Pieces.Where(p => p.OutfitAssetId is { } id && worn.Contains(id))
                .DistinctBy(p => p.Path, StringComparer.Ordinal).ToList();
            // An explicit Look with nothing worn left is dropped, and its entry is later released.
            // The exception is an entry that still holds more than offered items, which is kept.
            if (items.Count + pieces.Count > 0 || (explicitEntry is not null && HoldsMore(project, explicitEntry)))
                plan.Add(new PlanRow(look, explicitEntry, null, true, items, pieces));
        }
        return plan;
    }

    private static bool IsQuick(OutfitSwitchLook look)
        => look.EntryId is null && look.Items.Count == 1 && look.Pieces.Count == 0;

    private static HashSet<Guid> Wanted(IReadOnlyList<PlanRow> plan) =>
        plan.SelectMany(r => r.Outfits).ToHashSet();

    /// <summary>Refuses two Looks that hold the same item or piece before anything is changed.
    /// What an explicit row's entry already holds is not checked again.</summary>
    private static void RefuseShared(AvatarProject project, IReadOnlyList<PlanRow> plan)
    {
        // These are built from the rows' filtered items and pieces, so index i here matches
        // plan[i] and ItemHolder can skip the row itself.
        var Looks = plan.Select(r => new OutfitSwitchLook(r.Look.Name, r.Items, r.Pieces)).ToList();
        for (var i = 0; i < plan.Count; i++)
        {
            // Quick rows were already matched to a free item in Plan, so only explicit rows are
            // checked.
            if (!plan[i].Explicit) continue;
            var entry = plan[i].Entry;
            foreach (var id in plan[i].Items.Where(id => entry is null || !entry.TargetAssetIds.Contains(id)))
                if (ItemHolder(project, Looks, i, id) is { } holder)
                    throw BlockedBy(Looks[i].Name, holder);
            foreach (var piece in plan[i].Pieces.Where(p => entry is null
                || !entry.PieceTargets.Any(q => string.Equals(q.Path, p.Path, StringComparison.Ordinal))))
                if (PieceHolder(project, Looks, i, piece) is { } holder)
                    throw BlockedBy(Looks[i].Name, holder);
        }
    }

    // An entry already on by default wins - the base clothing only when it stays; else the row
    // holding the most recently worn of the planned outfits.
    private static DefaultPick? DefaultRow(AvatarProject project, IReadOnlyList<PlanRow> plan, bool includeBase)
    {
        // Entries are walked in project order, and the first entry on by default that still has a
        // row, or the base clothing while it stays, wins.
        foreach (var entry in Entries(project).Where(e => e.Kind == ToggleKind.Toggle && e.DefaultOn))
        {
            if (entry.SwitchRole == OutfitSwitchRole.BaseClothing)
            {
                if (includeBase) return new DefaultPick(null, true);
                continue;
            }
            if (plan.FirstOrDefault(r => ReferenceEquals(r.Entry, entry)) is { } row) return new DefaultPick(row, false);
        }
        // With no default kept, the row holding the most recently worn planned outfit is picked.
        // Null when none of them is worn.
        if (LatestWorn(project.AppliedOutfits, Wanted(plan)) is { } worn
            && plan.FirstOrDefault(r => r.Outfits.Contains(worn.AssetId)) is { } latest) return new DefaultPick(latest, false);
        return null;
    }

    // An entry's offered items and pieces become the row's; what it holds of items that are
    // worn but not offered stays.
    private static void Reshape(AvatarProject project, AbilityToggle entry, PlanRow row, HashSet<Guid> offered)
    {
        // The entry is left as it is when its offered items and piece paths already match the row.
        if (entry.TargetAssetIds.Where(offered.Contains).ToHashSet().SetEquals(row.Items)
            && OfferedPieces(entry, offered).Select(p => p.Path).ToHashSet(StringComparer.Ordinal)
                .SetEquals(row.Pieces.Select(p => p.Path)))
            return;
        // Items still worn but not offered stay. Items no longer worn at all are dropped. The
        // row's items are added after them.
        entry.TargetAssetIds = [.. entry.TargetAssetIds.Where(id => !offered.Contains(id)
            && project.AppliedOutfits.Any(o => o.AssetId == id)), .. row.Items];
        // Pieces with no outfit, or whose outfit is worn but not offered, stay. Pieces of offered
        // or unworn outfits are replaced by the row's.
        entry.PieceTargets = [.. entry.PieceTargets.Where(p => p.OutfitAssetId is not { } id
            || !(offered.Contains(id) || project.AppliedOutfits.All(o => o.AssetId != id))),
            .. row.Pieces.Select(CopyOf)];
    }

    /// <summary>The names of the built-in parts under one Look's own items that rest hidden -
    /// for a part a Look adopted, the rest it had before - and that no Look or outside toggle
    /// holds as a piece.</summary>
    public static IReadOnlyList<string> HiddenUnder(
        AvatarProject project, IReadOnlyList<OutfitSwitchLook> looks, int self)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(looks);
        // An out-of-range index gives an empty list.
        if (self < 0 || self >= looks.Count) return Array.Empty<string>();
        var roots = looks[self].Items.SelectMany(id => project.AppliedOutfits
            .Where(o => o.AssetId == id && o.InstanceName.Length > 0).Select(o => o.ScenePath())).ToList();
        var held = looks.SelectMany(l => l.Pieces).Concat(Outside(project).SelectMany(t => t.PieceTargets))
            .Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        // For a part a Look holds as an item piece, the rest from before the switch is what
        // counts. Its current rest may have been changed by the switch.
        var claimed = project.Toggles.Where(IsLookEntry).SelectMany(ItemPieces)
            .Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        return
        [
            .. project.BuiltInOverrides
                .Where(o => !held.Contains(o.Path)
                    && (o.RestByOutfitSwitch && claimed.Contains(o.Path)
                            ? o.RestBeforeOutfitSwitch : o.Kind) == BuiltInPartOverrideKind.RestHidden
                    && roots.Any(r => ScenePathSegments.IsWithin(o.Path, r)))
                .Select(o => o.PartName.Length > 0 ? o.PartName : ScenePathSegments.Leaf(o.Path)),
        ];
    }

    /// <summary>Settles the parts of pieces no Look holds any more whose rest the switch
    /// remembered: <see cref="LeftRest.Restore"/> puts the remembered rest back, or drops the
    /// override, where no toggle holds the part; <see cref="LeftRest.Show"/> shows it.</summary>
    internal static void SettleLeftPieces(AvatarProject project,
        IEnumerable<AbilityPieceTarget> left, LeftRest how)
    {
        var inLooks = project.Toggles.Where(IsLookEntry)
            .SelectMany(t => t.PieceTargets).Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        var heldNow = project.Toggles.SelectMany(t => t.PieceTargets)
            .Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        // Parts still held by some Look keep the switch's memory.
        var paths = left.Select(p => p.Path).Where(p => !inLooks.Contains(p)).ToHashSet(StringComparer.Ordinal);
        var moved = false;
        foreach (var part in project.BuiltInOverrides.Where(
            o => paths.Contains(o.Path) && o.RestByOutfitSwitch).ToList())
        {
            var remembered = part.RestBeforeOutfitSwitch;
            part.RestByOutfitSwitch = false;
            part.RestBeforeOutfitSwitch = null;
            switch (how)
            {
                // When another toggle still holds the part, no Restore case matches. Only the
                // memory is cleared, and the kind is left for that toggle.
                case LeftRest.Restore when !heldNow.Contains(part.Path) && remembered is { } r:
                    part.Kind = r;
                    break;
                // With no remembered rest, the override existed only for the switch, so it is
                // dropped.
                case LeftRest.Restore when !heldNow.Contains(part.Path):
                    project.BuiltInOverrides.Remove(part);
                    break;
                case LeftRest.Show:
                    // A part hidden only by the switch, with nothing remembered, loses its
                    // override. A removed part stays removed.
                    if (remembered is null && part.Kind == BuiltInPartOverrideKind.RestHidden)
                        project.BuiltInOverrides.Remove(part);
                    else if (part.Kind is not BuiltInPartOverrideKind.Removed)
                        part.Kind = BuiltInPartOverrideKind.RestShown;
                    break;
            }
            moved = true;
        }
        if (moved) project.BuiltInsRevision++;
    }

    /// <summary>Forgets the rest the switch remembered for the given pieces' parts.</summary>
    internal static void ForgetSwitchRests(AvatarProject project, IEnumerable<AbilityPieceTarget> heldBefore)
    {
        var paths = heldBefore.Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        foreach (var part in project.BuiltInOverrides.Where(
            o => paths.Contains(o.Path) && o.RestByOutfitSwitch).ToList())
        {
            part.RestByOutfitSwitch = false;
            part.RestBeforeOutfitSwitch = null;
        }
    }

    internal static bool IsLookEntry(AbilityToggle toggle)
        => IsEntry(toggle) && toggle.Kind == ToggleKind.Toggle
            && toggle.SwitchRole != OutfitSwitchRole.BaseClothing;

    private static IEnumerable<AbilityToggle> Outside(AvatarProject project) =>
        project.Toggles.Where(t => !IsEntry(t) && t.Kind == ToggleKind.Toggle);

    /// <summary>
    /// An entry holds more than the switch offers when it has blendshapes, pieces with no outfit,
    /// or items and pieces of outfits that are worn but not offered. Such an entry is kept even
    /// when its Look offers nothing.
    /// </summary>
    private static bool HoldsMore(AvatarProject project, AbilityToggle entry)
    {
        var offered = Offered(project);
        return entry.Blendshapes.Count > 0
            || entry.PieceTargets.Any(p => p.OutfitAssetId is not { } id
                || (!offered.Contains(id) && project.AppliedOutfits.Any(o => o.AssetId == id)))
            || entry.TargetAssetIds.Any(id => !offered.Contains(id)
                && project.AppliedOutfits.Any(o => o.AssetId == id));
    }

    private static HashSet<Guid> Offered(AvatarProject project) =>
        [.. Candidates(project).Select(o => o.AssetId)];

    private static List<AbilityPieceTarget> OfferedPieces(AbilityToggle entry, HashSet<Guid> offered) =>
        [.. entry.PieceTargets.Where(p => p.OutfitAssetId is { } id && offered.Contains(id))];

    /// <summary>
    /// Either path may be the ancestor. For example, a piece at "Coat" and one at "Coat/Sleeve"
    /// collide.
    /// </summary>
    private static bool Nested(string a, string b) =>
        ScenePathSegments.IsWithin(a, b) || ScenePathSegments.IsWithin(b, a);

    private static List<AbilityPieceTarget> ItemPieces(AbilityToggle entry) =>
        [.. entry.PieceTargets.Where(p => p.OutfitAssetId is not null)];

    private static AbilityPieceTarget CopyOf(AbilityPieceTarget piece) => new()
    {
        OutfitAssetId = piece.OutfitAssetId, Path = piece.Path, DisplayName = piece.DisplayName,
    };

    private static int IndexOf(IReadOnlyList<OutfitSwitchLook> looks, OutfitSwitchLook look)
    {
        // The Look is found by identity, so two equal Looks stay apart.
        for (var i = 0; i < looks.Count; i++) if (ReferenceEquals(looks[i], look)) return i;
        return -1;
    }

    /// <summary>Forgets the switch: its toggles are released - an adopted toggle goes back to
    /// being an ordinary one, the rest are deleted - and its folder is removed when nothing else
    /// is in it or moved into it. Returns how many toggles it forgot.</summary>
    public static int Remove(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var entries = Entries(project);
        // With no switch there is nothing to forget, and the folder is left alone.
        if (entries.Count == 0) return 0;
        var folder = entries[0].Page;
        // The pieces are taken before release, so their remembered rests can still be found by
        // path.
        var heldBefore = entries.Where(e => e.Kind == ToggleKind.Toggle)
            .SelectMany(e => ItemPieces(e)).ToList();
        foreach (var toggle in entries) Release(project, toggle);
        ForgetSwitchRests(project, heldBefore);
        // The folder menu is removed only when no other toggle sits in it or below it, and no
        // override moves anything into it.
        if (folder.Length > 0
            && project.Toggles.FirstOrDefault(t => t.Kind == ToggleKind.Menu
                && string.Equals(t.MenuPath, folder, StringComparison.Ordinal)) is { } emptied
            && !project.Toggles.Any(t => t.Id != emptied.Id && MenuPaths.IsSelfOrDescendant(t.Page, folder))
            && !project.MenuOverrides.Any(o => !string.IsNullOrEmpty(o.MoveTo)
                && MenuPaths.IsSelfOrDescendant(MenuPaths.Parent(o.MoveTo!), folder)))
            project.Toggles.Remove(emptied);
        // The base clothing is gone now, so every part it shipped goes back to removed, and its
        // tracked hides go.
        RevertShippedParts(project);
        return entries.Count;
    }

    // Every exclusive group without a default gets one: the entry whose outfit was worn last,
    // else its base clothing, else its first member. Returns the toggles turned on.
    public static IReadOnlyList<AbilityToggle> EnsureDefaults(
        IEnumerable<AbilityToggle> toggles, IEnumerable<AppliedOutfit> worn)
    {
        ArgumentNullException.ThrowIfNull(toggles);
        ArgumentNullException.ThrowIfNull(worn);
        var wornList = worn.ToList();
        var made = new List<AbilityToggle>();
        foreach (var group in toggles.Where(t =>
                t.Kind == ToggleKind.Toggle && !string.IsNullOrEmpty(t.ExclusiveTag))
            .GroupBy(t => t.ExclusiveTag, StringComparer.Ordinal))
        {
            var members = group.ToList();
            if (members.Any(t => t.DefaultOn)) continue;
            // The newest AppliedAt wins. Entries whose outfits are not worn are skipped.
            var pick = members.Select(t => (t, latest: LatestWorn(wornList, EntryOutfits(t))))
                .Where(x => x.latest is not null)
                .OrderByDescending(x => x.latest!.AppliedAt)
                .Select(x => x.t).FirstOrDefault()
                ?? members.FirstOrDefault(t => t.SwitchRole == OutfitSwitchRole.BaseClothing)
                ?? members[0];
            pick.DefaultOn = true;
            made.Add(pick);
        }
        return made;
    }

    /// <summary>The entry a group falls back on - its base clothing, else the one that is on by
    /// default. Null for a group of fewer than two.</summary>
    public static AbilityToggle? OffStateEntry(IReadOnlyList<AbilityToggle> group)
    {
        ArgumentNullException.ThrowIfNull(group);
        // A group of one has nothing to fall back from.
        if (group.Count < 2) return null;
        return group.FirstOrDefault(t => t.SwitchRole == OutfitSwitchRole.BaseClothing)
            ?? group.FirstOrDefault(t => t.DefaultOn);
    }

    /// <summary>Turns the parts the switch shipped that the base clothing no longer holds back to
    /// removed, and drops the tracked menu hides of parts the switch no longer holds. Returns
    /// whether it changed anything.</summary>
    public static bool RevertShippedParts(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var heldBase = HeldBaseParts(project);
        var changed = false;
        foreach (var part in project.BuiltInOverrides
            .Where(o => o.ShippedByOutfitSwitch && !heldBase.Contains(o.Path)))
        {
            // The part goes back to the removed kind it had before the base clothing shipped it.
            part.Kind = BuiltInPartOverrideKind.Removed;
            part.ShippedByOutfitSwitch = false;
            changed = true;
        }
        if (changed) project.BuiltInsRevision++;
        // A tracked hide keeps only the parts still held; one left with none goes
        var held = HeldParts(project);
        var forgot = false;
        foreach (var entry in project.MenuOverrides.Where(o => o.OutfitSwitchParts.Count > 0).ToList())
        {
            // A hide whose parts are all still held is left untouched.
            if (entry.OutfitSwitchParts.All(held.Contains)) continue;
            entry.OutfitSwitchParts = [.. entry.OutfitSwitchParts.Where(held.Contains)];
            // A hide left with no parts is removed. A hide with some parts left keeps only those.
            if (entry.OutfitSwitchParts.Count == 0) project.MenuOverrides.Remove(entry);
            forgot = true;
        }
        if (forgot) project.MenuOverridesRevision++;
        return changed || forgot;
    }

    /// <summary>
    /// Hides, with a menu override the switch tracks as its own, the covering menu path of each
    /// part the switch holds that <paramref name="coverage"/> marks as taken over, as planned by
    /// <see cref="PlannedHides"/>. A tracked hide remembers the parts it was put for, so
    /// <see cref="RevertShippedParts"/> can take it out again with them.
    ///
    /// Returns whether anything changed.</summary>
    public static bool HideCoveringSwitches(
        AvatarProject project, IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        ArgumentNullException.ThrowIfNull(project);
        var changed = false;
        foreach (var (root, switchPath) in PlannedHides(project, HeldParts(project), coverage))
        {
            // Several parts under one covering path share one tracked hide.
            var entry = TrackedHide(project, root);
            if (entry is null)
                project.MenuOverrides.Add(new MenuOverride
                {
                    Path = root, Hide = true, OutfitSwitchParts = [switchPath],
                });
            else
                entry.OutfitSwitchParts.Add(switchPath);
            changed = true;
        }
        if (changed) project.MenuOverridesRevision++;
        return changed;
    }

    /// <summary>The menu paths <see cref="HideCoveringSwitches"/> would newly hide for the given
    /// parts - the ones no tracked hide covers yet.</summary>
    public static IReadOnlyList<string> SwitchesToHide(AvatarProject project,
        IReadOnlyCollection<string> parts, IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(parts);
        return [.. PlannedHides(project, parts, coverage)
            .Where(h => TrackedHide(project, h.Root) is null)
            .Select(h => h.Root).Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// <see cref="SwitchesToHide"/> for the scene roots of the given outfits.
    /// </summary>
    public static IReadOnlyList<string> OutfitSwitchesToHide(
        AvatarProject project, IReadOnlyCollection<Guid> outfitAssetIds,
        IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(outfitAssetIds);
        return SwitchesToHide(project, [.. outfitAssetIds.SelectMany(id => RootsOf(project, id))], coverage);
    }

    /// <summary>The scene paths an outfit's worn instances were placed under.</summary>
    public static IReadOnlyList<string> RootsOf(AvatarProject project, Guid assetId)
    {
        ArgumentNullException.ThrowIfNull(project);
        return
        [
            .. project.AppliedOutfits
                .Where(o => o.AssetId == assetId && o.InstanceName.Length > 0)
                .Select(o => o.ScenePath()),
        ];
    }

    /// <summary>Whether a part can be settled given the coverage. A part without adoptable
    /// coverage always can. With an adoptable parameter, it can when its covering menu path is
    /// hidden by an override or not edited by the user; otherwise only when the path is neither
    /// edited nor under another hidden or moved menu path.</summary>
    public static bool CanSettle(
        AvatarProject project, string path, IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        ArgumentNullException.ThrowIfNull(project);
        // With no coverage, or coverage that is not adoptable, nothing blocks settling.
        if (coverage is null || !coverage.TryGetValue(path, out var covering)
            || !covering.Adoptable)
            return true;
        var userEdited = UserEdited(project, covering.MenuPath);
        var parameter = covering.AdoptableParameter;
        // A parameter-backed covering blocks settling only when the user edited its path and that
        // path is not hidden.
        if (parameter is { Length: > 0 })
            return ToggleService.IsHiddenByOverride(project, covering.MenuPath) || !userEdited;
        // Without a parameter, any hide or move on an ancestor path also blocks settling. An
        // override on the path itself does not count here.
        return !userEdited
            && !project.MenuOverrides.Any(o => (o.Hide || !string.IsNullOrEmpty(o.MoveTo))
                && !string.Equals(o.Path, covering.MenuPath, StringComparison.Ordinal)
                && MenuPaths.IsSelfOrDescendant(covering.MenuPath, o.Path));
    }

    /// <summary>The hides the given parts call for: for each part whose coverage is a takeover
    /// and whose covering menu path the user has not edited, its covering path - unless the part
    /// is an outfit's own root that does not cover only its outfit, a tracked hide there already
    /// lists it, or the path is already hidden otherwise.</summary>
    private static List<(string Root, string SwitchPath)> PlannedHides(
        AvatarProject project,
        IReadOnlyCollection<string> parts,
        IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        var planned = new List<(string Root, string SwitchPath)>();
        // No coverage means no hides.
        if (coverage is null) return planned;
        var spoken = project.AppliedOutfits.Select(o => o.ScenePath())
            .Where(r => r.Length > 0).ToHashSet(StringComparer.Ordinal);
        foreach (var part in parts)
        {
            if (!coverage.TryGetValue(part, out var covering) || !covering.TakeOverClass
                || UserEdited(project, covering.MenuPath))
                continue;
            // An outfit's root is hidden only when its covering path covers nothing outside that
            // outfit. Otherwise other parts would be hidden with it.
            if (spoken.Contains(part) && !CoversOnlyTheOutfit(coverage, part))
                continue;
            // When a tracked hide is already there, only this part is added to its list.
            if (TrackedHide(project, covering.MenuPath) is { } tracked)
            {
                if (!tracked.OutfitSwitchParts.Contains(part, StringComparer.Ordinal))
                    planned.Add((covering.MenuPath, part));
                continue;
            }
            // A path adoptable by menu path counts as hidden only by an exact hide on it.
            // Otherwise a hide on any ancestor counts too.
            if (covering.AdoptableByMenuPath
                    ? project.MenuOverrides.Any(o => o.Hide && string.Equals(o.Path, covering.MenuPath, StringComparison.Ordinal))
                    : ToggleService.IsHiddenByOverride(project, covering.MenuPath))
                continue;
            planned.Add((covering.MenuPath, part));
        }
        return planned;
    }

    private static MenuOverride? TrackedHide(AvatarProject project, string switchPath) =>
        project.MenuOverrides.FirstOrDefault(o => o.OutfitSwitchParts.Count > 0
            && string.Equals(o.Path, switchPath, StringComparison.Ordinal));

    /// <summary>
    /// Any override on the path that is not a hide counts as an edit by the user.
    /// </summary>
    private static bool UserEdited(AvatarProject project, string switchPath) =>
        project.MenuOverrides.Any(o => !o.Hide && string.Equals(o.Path, switchPath, StringComparison.Ordinal));

    /// <summary>The paths of the pieces the base clothing holds.</summary>
    private static HashSet<string> HeldBaseParts(AvatarProject project) =>
        project.Toggles.Where(t => t.SwitchRole == OutfitSwitchRole.BaseClothing)
            .SelectMany(t => t.PieceTargets).Select(p => p.Path)
            .ToHashSet(StringComparer.Ordinal);

    /// <summary>Every part the switch holds: the base clothing's pieces, and the roots of the
    /// outfits the Looks show (<see cref="OutfitRootsInSwitch"/>).</summary>
    private static HashSet<string> HeldParts(AvatarProject project)
    {
        var held = HeldBaseParts(project);
        held.UnionWith(OutfitRootsInSwitch(project));
        return held;
    }

    /// <summary>The scene roots of every worn instance of the whole items the Looks show; the
    /// base clothing stays out.</summary>
    public static IReadOnlyList<string> OutfitRootsInSwitch(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return [.. Entries(project)
            .Where(e => e.Kind == ToggleKind.Toggle && e.SwitchRole != OutfitSwitchRole.BaseClothing)
            .SelectMany(e => e.TargetAssetIds).SelectMany(id => RootsOf(project, id)).Distinct(StringComparer.Ordinal)];
    }

    /// <summary>Whether a root's covering menu path covers nothing outside that root: true when
    /// the root has no coverage, or when every covered part on the same menu path lies within
    /// it.</summary>
    public static bool CoversOnlyTheOutfit(
        IReadOnlyDictionary<string, PieceCoverage> coverage, string root)
    {
        ArgumentNullException.ThrowIfNull(coverage);
        ArgumentNullException.ThrowIfNull(root);
        // For example, with root "Coat", a part "Hat" on the same menu path means the path covers
        // more than the outfit.
        return !coverage.TryGetValue(root, out var covering)
            || !coverage.Any(kv => string.Equals(kv.Value.MenuPath, covering.MenuPath, StringComparison.Ordinal)
                && !ScenePathSegments.IsWithin(kv.Key, root));
    }

    /// <summary>Whether the switch tracks a hide for any part besides the base clothing's.</summary>
    public static bool TracksOutfitRootHides(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var baseParts = HeldBaseParts(project);
        return project.MenuOverrides.Any(o => o.OutfitSwitchParts.Any(p => !baseParts.Contains(p)));
    }

    /// <summary>Whether a toggle is a Look of the switch that shows at least one whole item.</summary>
    public static bool ShowsWholeOutfits(AbilityToggle toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        return IsEntry(toggle) && toggle.Kind == ToggleKind.Toggle
            && toggle.SwitchRole != OutfitSwitchRole.BaseClothing
            && toggle.TargetAssetIds.Count > 0;
    }

    /// <summary>The scene paths the switch's entries name: the escaped instance name of each
    /// worn whole item, and each piece's path, resolved against its item when it has one.</summary>
    public static IReadOnlyList<string> KeepPaths(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var paths = new List<string>();
        foreach (var entry in Entries(project).Where(e => e.Kind == ToggleKind.Toggle))
        {
            paths.AddRange(entry.TargetAssetIds.SelectMany(id =>
                project.AppliedOutfits.Where(o => o.AssetId == id && o.InstanceName.Length > 0)
                    .Select(o => ScenePathSegments.Escape(o.InstanceName))));
            foreach (var piece in entry.PieceTargets)
            {
                // An item piece's path is resolved against its worn outfit, and an empty result is
                // skipped. A piece with no outfit keeps its path.
                var path = piece.OutfitAssetId is { } id
                    ? OutfitPieceResolution.Resolve(project.AppliedOutfits, id, piece.Path)
                    : piece.Path;
                if (path is { Length: > 0 }) paths.Add(path);
            }
        }
        return [.. paths.Distinct(StringComparer.Ordinal)];
    }

    private static bool IsEntry(AbilityToggle toggle) =>
        string.Equals(toggle.ExclusiveTag, ExclusiveTag, StringComparison.Ordinal);

    private static AbilityToggle? BaseClothingEntry(
        IReadOnlyList<AbilityToggle> entries) =>
        entries.FirstOrDefault(e =>
            e.Kind == ToggleKind.Toggle && e.SwitchRole == OutfitSwitchRole.BaseClothing);

    /// <summary>
    /// Stops one entry being an entry: an adopted toggle goes back to being an ordinary one,
    /// its tag and role taken off; any other entry is removed. Base clothing that was on by
    /// default is turned off first, its default mirrored to the parts' rest.
    /// </summary>
    private static void Release(AvatarProject project, AbilityToggle entry)
    {
        // Base clothing that was on by default has its default turned off and mirrored to the
        // parts' rest before it goes, so their shown state is not lost.
        if (entry.SwitchRole == OutfitSwitchRole.BaseClothing && entry.DefaultOn)
        {
            entry.DefaultOn = false;
            ToggleService.MirrorDefaultOnToRest(project, entry);
        }
        // A lent toggle is never deleted
        if (entry.SwitchRole == OutfitSwitchRole.Adopted)
        {
            entry.ExclusiveTag = null;
            entry.SwitchRole = OutfitSwitchRole.None;
        }
        else
        {
            project.Toggles.Remove(entry);
        }
    }

    /// <summary>
    /// Ties go to the later one in sequence because of &gt;=. Null when none is worn.
    /// </summary>
    private static AppliedOutfit? LatestWorn(
        IEnumerable<AppliedOutfit> worn,
        IReadOnlyCollection<Guid> outfitAssetIds) =>
        worn.Where(o => outfitAssetIds.Contains(o.AssetId))
            .Aggregate((AppliedOutfit?)null,
                (best, o) => best is null || o.AppliedAt >= best.AppliedAt ? o : best);

    /// <summary>
    /// A wear at exactly `at` counts as before it.
    /// </summary>
    private static AppliedOutfit? LatestWearBefore(
        IEnumerable<AppliedOutfit> worn, DateTimeOffset at) =>
        worn.Where(o => o.AppliedAt <= at)
            .Aggregate((AppliedOutfit?)null,
                (best, o) => best is null || o.AppliedAt >= best.AppliedAt ? o : best);

    /// <summary>Reuses a top-level menu of that name when the project has one, else makes a new
    /// one.</summary>
    private static (string Path, AbilityToggle? Created) CreateFolder(AvatarProject project, string menuName)
    {
        var name = SafeName(menuName);
        // The match ignores case and looks only at top-level menus.
        var existing = project.Toggles.FirstOrDefault(t =>
            t.Kind == ToggleKind.Menu && t.Page.Length == 0
            && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        if (existing is not null) return (existing.MenuPath, null);
        var folder = new AbilityToggle { Name = UniqueName(project, string.Empty, name), Kind = ToggleKind.Menu };
        project.Toggles.Add(folder);
        return (folder.MenuPath, folder);
    }

    /// <summary>
    /// The match ignores case and skips self. For example, with "Casual" and "Casual 2" taken, this
    /// gives "Casual 3".
    /// </summary>
    private static string UniqueName(AvatarProject project, string page, string name,
        AbilityToggle? self = null)
    {
        var baseName = SafeName(name);
        var candidate = baseName;
        var n = 2;
        while (project.Toggles.Any(t => t != self && string.Equals(t.MenuPath, Join(page, candidate), StringComparison.OrdinalIgnoreCase)))
        {
            candidate = $"{baseName} {n}";
            n++;
        }
        return candidate;
    }

    private static string Join(string page, string name) =>
        page.Length == 0 ? name : page + "/" + name;

    private static string SafeName(string name)
    {
        // Slashes would split the menu path. For example, "a/b" becomes "a-b", and a name left
        // empty becomes "-".
        var cleaned = name.Replace('/', '-').Replace('\\', '-').Trim();
        return cleaned.Length > 0 ? cleaned : "-";
    }

    internal static ToggleException BlockedBy(string look, OutfitSwitchHolder holder) =>
        new(ToggleError.OutfitSwitchLookShared,
            $"the Look '{look}' holds something '{holder.Name}' already holds; a piece can be in one Look only")
        { Ability = holder.Name };

    private sealed record PlanRow(OutfitSwitchLook Look, AbilityToggle? Entry, AbilityToggle? Adopt,
        bool Explicit, IReadOnlyList<Guid> Items, IReadOnlyList<AbilityPieceTarget> Pieces)
    {
        /// <summary>
        /// These are every outfit the row touches, whole or by piece. Plan uses them against
        /// duplicates, and DefaultRow uses them to pick by wear.
        /// </summary>
        public HashSet<Guid> Outfits { get; } =
            [.. Items, .. Pieces.Select(p => p.OutfitAssetId).OfType<Guid>()];
    }

    private sealed record DefaultPick(PlanRow? Row, bool Base);
}
