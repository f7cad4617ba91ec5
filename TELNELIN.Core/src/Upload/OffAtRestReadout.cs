using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// What a publish's performance offer did, for the readout.
/// <para>
/// <see cref="BridgeOffAtRestSummary.NotNeeded"/> means "the estimate was already under the limit" — but it
/// does not imply the readout stayed silent. These readers tell silence-because-idle from the sentences
/// instead, and keep the slot count the rung left: the report's actual count when it shipped one, else the
/// estimate's projection.
/// </para>
/// </summary>
public static class OffAtRestReadout
{
    /// <summary>
    /// The pass genuinely did nothing — no warning, no toggle, no dead-mesh cut. Only that should produce no
    /// "Already in budget (…)" sentence: that one says off-at-rest had nothing TO DO, and these changes ship.
    /// </summary>
    public static bool FoundNothing(BridgeOffAtRestSummary pieces)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        // NotNeeded counts as having found something here: that case has its own sentence, so only
        // a pass with no skip, no candidates, no engagement, no dead cuts and no toggled removal
        // reads as idle.
        return !pieces.NotNeeded && pieces.Skip is null && pieces.Candidates == 0
            && !pieces.Engaged && pieces.DeadRemoved == 0
            && (pieces.Removed?.Any(static r => r.Kind == "toggled") != true);
    }

    /// <summary>The sentence behind an inconclusive skip; <see langword="null"/> for a skip that decided nothing or reports its own findings.</summary>
    public static ReadoutSentence? Skipped(BridgeOffAtRestSummary pieces)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        // Any other skip value, or no skip at all, yields null so the caller falls back to the
        // pass's own findings.
        return pieces.Skip switch
        {
            "unreachable" => new ReadoutSentence("Upload_PerfOffAtRestUnreachable"),
            // The pass's own pin names, exactly as budget shortfalls are reported; without them the plain
            // sentence is used rather than invented pins.
            "rankPinned" when pieces.RankPinnedBy is { Count: > 0 } pins
                => new ReadoutSentence("Upload_PerfOffAtRestRankPinnedFormat", new ReadoutPins(pins)),
            "rankPinned" => new ReadoutSentence("Upload_PerfOffAtRestRankPinned"),
            _ => null
        };
    }

    /// <summary>Whether what the effect clamps did reached the limit on its own, so this pass rightly reserved nothing for off-at-rest.</summary>
    public static bool EffectsWereEnough(BridgeOffAtRestSummary pieces, BridgeParticleBudgetSummary? effects)
    {
        // Example: with no FinalSlots, effects at 12 materials before clamps and 8 after, and a
        // limit of 10, an estimate-based basis still passes because 12 was over the limit before
        // the clamps.
        ArgumentNullException.ThrowIfNull(pieces);
        // A reported final count is checked against the pass's own limit; without one, the effects' material
        // count after the clamps must sit within its limit.
        return pieces.NotNeeded && pieces.Removed?.Any() != true && effects is { RemovedMaterialSlots: > 0 }
            && (pieces.FinalSlots is { } finalSlots
                ? finalSlots <= pieces.Limit
                : effects.MaterialLimit > 0 && effects.MaterialsAfter <= effects.MaterialLimit)
            && (pieces.Basis == "projected" || (effects.MaterialLimit > 0 && effects.MaterialsBefore > effects.MaterialLimit));
    }

    /// <summary>The slot count the rung left in place: the pass's report when it shipped one — authoritative even when it says zero — else the estimate's projection.</summary>
    public static int Remaining(BridgeOffAtRestSummary pieces)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        // A reported FinalSlots of 0 wins over SlotsAfter; only a missing report falls back to the
        // projection.
        return pieces.FinalSlots ?? pieces.SlotsAfter;
    }

    /// <summary>
    /// Picks among three wordings: effects alone were enough, the remaining count is still over the
    /// limit, or plain not-needed.
    /// </summary>
    public static ReadoutSentence NotNeededSentence(BridgeOffAtRestSummary pieces, BridgeParticleBudgetSummary? effects)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        if (EffectsWereEnough(pieces, effects)) return new ReadoutSentence("Upload_PerfOffAtRestEffectsEnough");
        int remaining = Remaining(pieces);
        // A limit of zero or less means no limit is known, so the over-limit wording is never used
        // with it.
        return pieces.Limit > 0 && remaining > pieces.Limit
            ? new ReadoutSentence("Upload_PerfOffAtRestExpectedWithinFormat", new ReadoutCount(remaining), new ReadoutCount(pieces.Limit))
            : new ReadoutSentence("Upload_PerfOffAtRestNotNeeded");
    }

    /// <summary>True when the rung engaged but the report said the count the passes topped still lands over.</summary>
    public static bool SaysOver(BridgeOffAtRestSummary pieces)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        // Never over for "rankPinned": what cannot be re-disabled is history, and re-deriving the count from
        // the estimate would warn on the same pass the sentence tells to re-scan.
        return !pieces.NotNeeded && pieces.Skip != "rankPinned" && pieces.Limit > 0 && Remaining(pieces) > pieces.Limit;
    }

    /// <summary>
    /// Meshes an engaged performance choice folded together this publish: the source meshes rewritten plus the
    /// FX pieces rewritten.
    /// </summary>
    public static int PiecesFoldedByMerge(BridgeSkinnedMeshMergeSummary? merge) =>
        merge is null ? 0 : merge.PiecesRewritten + merge.FxPiecesRewritten;
}
