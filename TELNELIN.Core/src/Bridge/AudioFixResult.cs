/*
 * Immutable positional records report a trimming step: source counts before and after against a
 * limit, tallies that default to zero, and optional details such as removals, warnings and final
 * counts that stay null unless the caller sets them.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeAudioVariantTrimSummary(
    bool Engaged,
    bool NotNeeded,
    int SourcesBefore,
    int SourcesAfter,
    int Limit,
    int DeadRemoved = 0,
    int VariantsRemoved = 0,
    int Groups = 0,
    int GroupsTrimmed = 0,
    int CurvesRetargeted = 0,
    int CurvesDropped = 0,
    int ClipsRewritten = 0,
    int SkippedUnrewritable = 0,
    string? SkipReason = null,
    IReadOnlyList<BridgeAudioVariantRemoval>? Removed = null,
    int? FinalSources = null,
    int? PredictionErrorSources = null,
    string? Warning = null,
    IReadOnlyList<string>? AtPoorLimit = null);

/// <summary>
/// Pairs one removed path with the path recorded as kept.
/// </summary>
public sealed record BridgeAudioVariantRemoval(string Path, string KeptPath);
