using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

// Pure merge report reading shared by the upload report and the projection
// store: which counters evidence material-slot folding, the materials note,
// and the optional materials sentence. ONE reading the report and
// projections must not diverge on — host copies drifted repeatedly before
// this lived in Core.
public static class SkinnedMeshMergeReadout
{
    public static int FoldedForMaterialSlots(BridgeSkinnedMeshMergeSummary? merge) =>
        merge?.MaterialPiecesRewritten ?? 0;

    public static bool NamesMaterialSlots(BridgeSkinnedMeshMergeSummary? merge) =>
        FoldedForMaterialSlots(merge) > 0;

    // The materials report's note: WHY the report disagrees with the executor.
    public enum MaterialNote
    {
        None,
        Unreachable,  // the best reachable chain still exceeds the limit
        RankPinned,   // the chain is pinned: reducing outfits cannot move it
        Shortfall,    // after folding, the projected count still exceeds the limit
        Unknown,      // the bridge could not describe its prediction
        Undone,       // the bridge restored the pre-fold state
        UndoFailed,   // restore could not bring the chain back: the avatar carries a merged mesh
    }

    public static MaterialNote Note(BridgeSkinnedMeshMergeSummary? merge)
    {
        if (merge is null) return MaterialNote.None;
        switch (merge.MaterialsSkip)
        {
            // The bridge's statement of the wearer's situation is sharper than
            // threshold arithmetic: a best chain within the limit is pinned,
            // one above it is unreachable; without both counts the prediction
            // cannot be read.
            case "unreachable":
                // A best of 8 against a limit of 10 reads as RankPinned, while 12 against 10 reads
                // as Unreachable.
                if (merge.MaterialsBest is { } best && merge.MaterialLimit is { } bestLimit)
                    return best <= bestLimit ? MaterialNote.RankPinned : MaterialNote.Unreachable;
                return MaterialNote.Unknown;
            case "rankPinned":
                return MaterialNote.RankPinned;
            case "unknown":
                return MaterialNote.Unknown;
            // Restore events: the projection after a restore describes a chain
            // that was attempted and withdrawn, not a cap the wearer must reduce.
            case "undone":
                return MaterialNote.Undone;
            case "undoFailed":
                return MaterialNote.UndoFailed;
        }
        // The bridge's share first, the local recount second: a bridge that
        // cannot describe its prediction (counts null) must not be read as a
        // shortfall.
        int? projected = merge.FinalMaterials ?? merge.MaterialsProjectedAfter;
        // Shortfall needs actual folding: a projection of 14 over a limit of 10 with zero
        // rewritten pieces yields None.
        if (FoldedForMaterialSlots(merge) > 0 && projected is { } after
            && merge.MaterialLimit is { } limit && after > limit)
            return MaterialNote.Shortfall;
        return MaterialNote.None;
    }

    // The materials report's optional extra sentence.
    public static ReadoutSentence? MaterialSentence(BridgeSkinnedMeshMergeSummary? merge) =>
        Note(merge) switch
        {
            MaterialNote.Unreachable => new("Upload_PerfSkinnedMeshMergeMaterialsUnreachableFormat",
                new ReadoutCount((long)merge!.MaterialsBest!.Value),
                new ReadoutCount((long)merge.MaterialLimit!.Value)),
            MaterialNote.RankPinned => new("Upload_PerfSkinnedMeshMergeMaterialsPinned"),
            MaterialNote.Shortfall => new("Upload_PerfSkinnedMeshMergeMaterialsShortfallFormat",
                new ReadoutCount((long)(merge!.FinalMaterials ?? merge.MaterialsProjectedAfter)!.Value),
                new ReadoutCount((long)merge.MaterialLimit!.Value)),
            MaterialNote.Unknown => new("Upload_PerfSkinnedMeshMergeMaterialsUnknown"),
            // The bridge restored the pre-fold state itself, so the final model
            // carries no limit-forced merge.
            MaterialNote.Undone => new("Upload_PerfSkinnedMeshMergeMaterialsUndone"),
            // Restore failed: the avatar carries a merged mesh — the one state
            // that is not a budget fact but an active problem.
            MaterialNote.UndoFailed => new("Upload_PerfSkinnedMeshMergeMaterialsUndoFailed"),
            _ => null,
        };
}
