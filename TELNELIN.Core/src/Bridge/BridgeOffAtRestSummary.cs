/*
 * Immutable positional record that carries one summary's counts and details. Only the first five
 * values must be given; the rest default to zero or null when a caller leaves them out.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Nullable members such as FinalSlots, Warning and Removed stay null unless set, so code that
/// reads them must check before use.
/// </summary>
public sealed record BridgeOffAtRestSummary(
    bool Engaged,
    bool NotNeeded,
    int SlotsBefore,
    int SlotsAfter,
    int Limit,
    int OwnSlots = 0,
    int MarkerSlots = 0,
    int Candidates = 0,
    int CandidateSlots = 0,
    int DeadRemoved = 0,
    int ToggledRemoved = 0,
    int Skipped = 0,
    string? SkipReason = null,
    IReadOnlyList<BridgeOffAtRestRemoval>? Removed = null,
    int? FinalSlots = null,
    int? PredictionErrorSlots = null,
    string? Warning = null,
    IReadOnlyList<string>? AtPoorLimit = null,
    int? ParticleSlots = null,
    int? ParticleRungSlots = null,
    string? Basis = null,
    string? Skip = null,
    IReadOnlyList<BridgeRankPin>? RankPinnedBy = null
);
