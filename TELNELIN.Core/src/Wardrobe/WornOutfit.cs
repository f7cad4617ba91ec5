using System;
using System.Collections.Generic;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// What a just-worn outfit actually did to the avatar and its rig -- the single result every wear,
/// swap, and colorway-loadout path hands back, in the language the avatar speaks (named slots,
/// named conflicts) rather than the context-menu's own error strings.
/// </summary>
public sealed record WornOutfit(
    AppliedOutfit Entry,
    // Which human bone the fitting layer auto-linked the new outfit to, if any -- null when nothing
    // was auto-linked (an explicit target bone, or no humanoid rig / no matching bone).
    string? AutoLinkedHumanBone = null,
    // What SetupOutfit actually built for this outfit -- null when nothing needed it (no rig), or it
    // failed loudly. Carried forward (not discarded, as Entry's spawned nodes have to be) so a caller
    // that needs to reverse this application -- the colorway switcher, when the user switches a
    // colorway back off -- still has these to hand.
    BridgeSetupOutfitResult? SetupOutfit = null,
    // How each piece actually reached its new bone, when the fitting layer had to do more than a
    // static hold -- a bone transform and a blend-shape zero over one pose-roll step, or an inverse-
    // kinematics solve (IkSettled/IkFellBack) -- rather than just riding along rigidly. Null when
    // nothing needed anything but a static hold, the common case.
    WearFittingPath? FittedBy = null
);

/// <summary>
/// How a colorway switch's outfit slots split between ones the outgoing colorway was carrying with
/// it (dropped, and put away) and ones wearing the colorway itself just now added (kept) -- the
/// fold <see cref="WearService.CarryOverOutfitsToColorway"/> reports back so its caller can say,
/// honestly, what the new colorway is and is not wearing.
/// </summary>
public readonly record struct ColorwayCarryResult(int Carried, int Dropped)
{
    /// <summary>
    /// True only when the switch neither kept nor dropped any slot, so a caller can skip reporting
    /// on a colorway switch that moved no outfits. A switch that only dropped slots is not empty,
    /// even with nothing carried over to the new colorway.
    /// </summary>
    public bool IsEmpty => Carried == 0 && Dropped == 0;
}

/// <summary>
/// What applying or removing a colorway's granted abilities actually did to the avatar -- the
/// fold <see cref="WearService.ApplyColorwayAbilities"/> and <see cref="WearService.RemoveColorwayAbilities"/>
/// report back in place of an ad-hoc pair of message/successful fields, so one name per outcome
/// (<c>Targets</c>/<c>Restored</c>/<c>Refused</c>/<c>Dropped</c>) carries both the message a
/// caller would quote and the headline flag it would test, and a calling dialog's own copy of that
/// same count no longer has to agree with this service's by being written twice.
/// </summary>
public readonly record struct ColorwayAbilityResult(
    int Targets,
    int Restored,
    int Refused,
    int Dropped = 0,
    bool OverBudget = false,
    // Blocked -- not refused on sight alone -- a derived stat below a gate its component's own
    // authored requirements hold, unlike Refused's a write that would leave the skeleton illegal;
    // counted separately so a caller can still say "nothing granted" when every target was gated,
    // rather than conflating this with a genuine, unauthored refusal.
    int Gated = 0,
    // Unrested (not a hard Gated, not an over-budget refusal) -- remainder past this
    // progress discipline's own per-session slice, held rather than granted; counted separately so
    // a caller can say "give it a rest" and hand back the unused part later, rather than conflating
    // this with a genuine refusal or a permanent drop it would otherwise have to settle.
    int Unrested = 0
);

/// <summary>
/// The where-to-re-attach plan for carrying attachments forward to a colorway's own authored
/// floater list: one entry per authored outer-tree floater, naming its saved resources
/// path (matching what WearResource would have seeded natively), the specific taken-off piece the
/// player actually left this floater in to be carried from (null when no ring piece carries this
/// profile -- a brand-new floater the colorway itself adds, not an update of any specific piece;
/// spawned with no slot preselection at all), every DISTINCT taken-off piece that also left this
/// floater in (usually one, but two outfits genuinely can both be taken off on the very
/// same floater -- both are recorded and both restored, never collapsed to just one and dropping
/// the other unrestorable), and the host bone path it
/// carries -- or AlreadyThere, set when the outgoing colorway still wears something already parked
/// on this exact floater (reserved already this Destroy cycle, before this list is even built), or
/// when more than one colorway ring claimed the very same floater (the second one to carry is held
/// off, not de-reserved -- a silent overwrite of that claim would otherwise eventually strand an
/// unclaimed entry once the first carried copy is eventually taken off, and an unclaimed
/// ActiveEntry is exactly what a normal avatar-specific outfit is never supposed to persist as),
/// so its caller knows to leave it alone rather than redundantly re-applying over the top.
/// </summary>
public sealed record ColorwayAttachmentPlan(
    string Path,
    Guid? AnchorId,
    string? BonePath,
    // Empty (not null) when the player's own choice left this floater worn with no
    // on-disk outfit to carry over -- a deliberately buildable, permission-less, parameter-less
    // attachment family -- so RestoreColorwayAttachmentsAsync can rebuild it from the colorway's
    // own authored definition instead of dropping it with "outfit data is no longer on disk".
    IReadOnlyList<TakenOffPieceSetting> Sources,
    bool AlreadyThere
);
