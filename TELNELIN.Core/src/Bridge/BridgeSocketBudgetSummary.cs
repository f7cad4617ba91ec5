using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Machine-readable record of the contact budget's effect: what the budget
/// predicted, what it changed, and, after a bake, what was measured.
/// </summary>
/// <param name="Engaged">The budget was needed and applied</param>
/// <param name="NotNeeded">Prediction <= limit; the document is unchanged</param>
/// <param name="Sockets">Socket items after this pass</param>
/// <param name="Plugs">Plug items after this pass (synthesised ones included)</param>
/// <param name="PredictedBefore">(S-1)² + 2·ceil(P/S)·P before</param>
/// <param name="PredictedAfter">(S-1)² + 2·ceil(P/S)·P after</param>
/// <param name="TpsSendersReplaced">TPS TemporalMapping senders rebuilt as relays, diameter 2</param>
/// <param name="SynthesisedPlugs">Plugs the un-covered-remainder rule added</param>
/// <param name="DepthItems">New items containing a depth action. Must stay 0 (H-OUTLINE-DEPTH)</param>
/// <param name="DepthActionsDropped">Depth actions rewritten to height in the leg-block</param>
/// <param name="Skipped">Tasks not wired/priced at 1.4.x-1 because 1.4.x-3 owns them</param>
/// <param name="SkipReason">Why they were skipped</param>
/// <param name="WeightWarning">Non-null if max/min needed weighting neither path has</param>
/// <param name="MarkerSlotsFreed">Pre-existing At-Rest slots re-pointed to new sockets (d.87, 1.4.x-4), borrowed first</param>
/// <param name="AtPoorLimit">Named plugs still without a socket under their own parts block: user failures, not defaults</param>
/// <param name="MaterialLimit">The project ObjectMaterialLimit minus the Mold overhead reserve</param>
/// <param name="OwnSlots">Pre-existing At-Rest slots already pointed at this leg's sockets</param>
/// <param name="OffAtRestSlotsAssumed">Every other At-Rest slot, assumed to hold an unrelated object</param>
/// <param name="ProjectedMaterialsBefore">OwnSlots + OffAtRestSlotsAssumed, over sockets + plugs</param>
/// <param name="ProjectedMaterialsAfter">ProjectedMaterialsBefore + 2 per new plug: each one re-points a slot (still within the limit), the socket adds one boundary-carry slot, and the shortfall-2 own marker the kernel adds is one of those</param>
/// <param name="ProjectedMarkerSlots">ProjectedMaterialsAfter - sockets - plugs</param>
/// <param name="SocketsLeftOutForMaterials">Pressure trim: enclosed sockets excluded while nothing reaching, biggest first (plugs have no place to be)</param>
/// <param name="PlugsLeftOutForMaterials">Pressure trim: sockets excluded and enclosed plugs reduced until one fits as slot-1 (d.89)</param>
/// <param name="MaterialsUnreachable">Even gutting the leg to one reaching socket and one adjacent plug does not fit. With a bake, the solver decides; without one, the writer fails loudly and plugs are never left out</param>
/// <param name="MeasuredMarkerSlotsAfterBake">AdditionalTransforms.Count - Transforms.Count, counted by the COM verifier. Null without a bake</param>
/// <param name="PredictionErrorMarkers">Measured minus (ProjectedMarkerSlots + PlugsLeftOutForMaterials). Non-zero means the leg was not what this summary predicted, which is also what the snapshot diff reports</param>
/// <param name="FinalMaterials">Total materials on the final leg (sockets + plugs), counted by the COM verifier</param>
/// <param name="PredictionErrorMaterials">Measured minus (ProjectedMaterialsAfter - PlugsLeftOutForMaterials). Non-zero means the leg was not what this summary predicted, which is also what the snapshot diff reports</param>
/// <param name="MaterialBasis">The plain-English version of the forecast above, worded for the operator rather than for the per-object limit. The materials limit covers sockets, plugs and markers together, so the socket-and-plug counts alone are not the whole story. Null when the budget was not engaged</param>
public sealed record BridgeSocketBudgetSummary(
    bool Engaged,
    bool NotNeeded,
    int Limit,
    int Existing,
    int Sockets,
    int Plugs,
    int PredictedBefore,
    int PredictedAfter,
    int TpsSendersReplaced = 0,
    int SynthesisedPlugs = 0,
    int DepthItems = 0,
    int DepthActionsDropped = 0,
    int SocketsLeftOut = 0,
    int PlugsLeftOut = 0,
    int MarkerSlotsFreed = 0,
    int Skipped = 0,
    string? SkipReason = null,
    IReadOnlyList<BridgeSocketBudgetOperation>? Operations = null,
    string? WeightWarning = null,
    int? MeasuredAfterBake = null,
    int? PredictionErrorBake = null,
    int? FinalContacts = null,
    int? PredictionErrorFinal = null,
    string? Warning = null,
    IReadOnlyList<string>? AtPoorLimit = null,
    int MaterialLimit = 0,
    int OwnSlots = 0,
    int OffAtRestSlotsAssumed = 0,
    int ProjectedMaterialsBefore = 0,
    int ProjectedMaterialsAfter = 0,
    int ProjectedMarkerSlots = 0,
    int SocketsLeftOutForMaterials = 0,
    int PlugsLeftOutForMaterials = 0,
    bool MaterialsUnreachable = false,
    int? MeasuredMarkerSlotsAfterBake = null,
    int? PredictionErrorMarkers = null,
    int? FinalMaterials = null,
    int? PredictionErrorMaterials = null,
    string? MaterialBasis = null);
