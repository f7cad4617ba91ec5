using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// What a publish's rank-reach decisions mean for the readout, so the wordings live in the core instead of
/// being improvised per source adapter.
/// </summary>
public static class RankReachReadout
{
    /// <summary>
    /// The components decimation skipped, for the pin sentence: the reach's pins with off-at-rest when it is
    /// on, else those without it. Empty when there is no reach or optimization or decimation is off.
    /// </summary>
    public static IReadOnlyList<BridgeRankPin> DecimationSkipPins(
        BridgeRankReach? reach, bool optimize, bool offAtRest, bool decimation)
    {
        // Any of the three missing or off gives an empty list, never null.
        if (reach is null || !optimize || !decimation) return [];
        return offAtRest ? reach.PinnedBy : reach.PinnedByWithoutOffAtRest;
    }

    /// <summary>
    /// The pin sentence for the project's upload settings: the components decimation skipped
    /// (<see cref="DecimationSkipPins"/>, decimation on when the project has an effective target). Null when
    /// none were skipped.
    /// </summary>
    public static ReadoutSentence? DecimationSkipSentence(BridgeRankReach? reach, Domain.AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var pins = DecimationSkipPins(reach, project.OptimizeOnUpload, project.OffAtRestOnUpload,
            DecimationPresets.EffectiveTarget(project.DecimationTargetTriangles) is not null);
        return pins.Count > 0 ? new ReadoutSentence("Upload_PerfDecimationRankFormat", new ReadoutPins(pins)) : null;
    }

    /// <summary>
    /// The line after the decimation ratio: pins first (which components kept which triangles), then the
    /// residual verdict against the shipping estimate. Null when there is no decimation summary.
    /// </summary>
    public static ReadoutSentence? DecimationNote(
        BridgeDecimationSummary? decimation, BridgePerfSnapshot? after, long reservedByEffects)
    {
        if (decimation is null) return null;
        // The checks run in priority order and the first match returns, so pins hide unreachable,
        // over-budget and warning verdicts.
        if (decimation.RankPinnedBy is { Count: > 0 } pins)
            return new ReadoutSentence("Upload_PerfDecimationRankFormat", new ReadoutPins(pins));
        if (DecimationBudget.IsUnreachable(decimation))
            return new ReadoutSentence(
                "Upload_PerfDecimationUnreachableFormat", new ReadoutCount(decimation.TargetTriangleCount), new ReadoutCount(decimation.IneligibleTriangles));
        if (DecimationBudget.OverBudgetTriangles(decimation, after) is > 0)
            return new ReadoutSentence("Upload_PerfDecimationOverFormat", new ReadoutCount(decimation.FinalTriangles ?? after?.Triangles ?? 0), new ReadoutCount(decimation.TargetTriangleCount));
        if (decimation.Warning is { Length: > 0 } warning)
            return new ReadoutSentence("Upload_PerfDecimationSkippedFormat", new ReadoutText(warning));
        return reservedByEffects <= 0
            ? new ReadoutSentence("Upload_PerfDecimationFormat", new ReadoutCount(decimation.TargetTriangleCount))
            : new ReadoutSentence("Upload_PerfDecimationReservedFormat", new ReadoutCount(decimation.TargetTriangleCount), new ReadoutCount(reservedByEffects));
    }

    /// <summary>
    /// The Materials family leftovers: marker material slots, and particle plus trail-line slots, against the
    /// final slot count. Empty unless the final snapshot has materials and a slot count and MaterialCount is pinned.
    /// </summary>
    public static IReadOnlyList<ReadoutSentence> MaterialNote(BridgePerfSnapshot? final, IReadOnlyList<BridgePerfStat> pinned)
    {
        ArgumentNullException.ThrowIfNull(pinned);
        BridgePerfMaterials? materials = final?.Materials;
        if (materials is null || final?.MaterialSlots is not { } slots || !pinned.Any(static stat => stat.Name == "MaterialCount"))
            return [];
        // Missing particle or trail counts count as 0.
        int particleShare = materials.ParticleSlots.GetValueOrDefault() + materials.TrailLineSlots.GetValueOrDefault();
        var lines = new List<ReadoutSentence>();
        if (materials.SpsMarkerSlots > 0)
            lines.Add(new ReadoutSentence(
                "Upload_PerfMaterialMarkersFormat", new ReadoutCount(materials.SpsMarkerSlots), new ReadoutCount(slots), new ReadoutCount(Math.Max(0, slots - materials.SpsMarkerSlots - particleShare))));
        if (particleShare > 0)
            lines.Add(new ReadoutSentence(
                "Upload_PerfMaterialParticlesFormat", new ReadoutCount(particleShare), new ReadoutCount(slots)));
        return lines;
    }
}
