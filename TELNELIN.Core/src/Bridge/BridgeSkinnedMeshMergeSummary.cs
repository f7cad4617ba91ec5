using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// What the skinned-mesh merge of a build did: the projected mesh counts against Limit, how many
/// pieces each merge path folded and rewrote, what each safety gate skipped, and the material-slot
/// side of the fold. MaterialsSkip is the bridge's own word for a material projection it did not
/// act on ("unreachable", "rankPinned", "unknown", "undone", "undoFailed"); the material counts are
/// null when the bridge could not describe them.
/// </summary>
public sealed record BridgeSkinnedMeshMergeSummary(
    bool Engaged,
    bool NotNeeded,
    int ProjectedBefore,
    int ProjectedAfter,
    int Limit,
    int WardrobeMerged = 0,
    int ToggleRootGroups = 0,
    int ToggleRootMerged = 0,
    int PiecesRewritten = 0,
    int TogglesRewritten = 0,
    int FxPiecesRewritten = 0,
    int FxClipsRewritten = 0,
    int FxDeadRemoved = 0,
    int Ejected = 0,
    int SkippedMaterialAnimated = 0,
    int SkippedAssetToggled = 0,
    int SkippedFxUnrewritable = 0,
    int SkippedIneligible = 0,
    int MaterialPiecesRewritten = 0,
    int? MaterialsProjectedAfter = null,
    int? FinalMaterials = null,
    int? MaterialLimit = null,
    int? MaterialsBest = null,
    string? MaterialsSkip = null,
    string? Warning = null,
    IReadOnlyList<string>? AtPoorLimit = null);
