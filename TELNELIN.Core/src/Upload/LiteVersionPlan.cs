using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The rank ladder and settings behind a Lite Version: which ranks a source can offer, how a
/// copy is armed for its target rank, and whether an upload reached it.
/// </summary>
public static class LiteVersionPlan
{
    /// <summary>
    /// This is the bridge protocol minor version from which a target rank is honoured. Only major
    /// version 1 is accepted.
    /// </summary>
    public const int TargetRankProtocolMinor = 162;

    private const int LiteTriangleCeiling = 70000;

    /// <summary>
    /// Any rank other than Good maps to Medium.
    /// </summary>
    public static string RankName(LiteRank rank) => rank == LiteRank.Good ? "Good" : "Medium";

    public static string WireRank(LiteRank rank) => rank == LiteRank.Good ? "good" : "medium";

    public static bool BridgeHonorsTargetRank(int protocolMajor, int protocolMinor) =>
        protocolMajor == 1 && protocolMinor >= TargetRankProtocolMinor;

    /// <summary>Ranks strictly better than the source's; none when the source rank is unknown.</summary>
    public static IReadOnlyList<LiteRank> OfferedRanks(string sourceRank)
    {
        if (PerfStatTable.RankOrder(sourceRank) is not int source)
            return [];
        // A higher RankOrder means a better rank. For example, a Medium source offers Good only.
        return [.. Enum.GetValues<LiteRank>().Where(rank => PerfStatTable.RankOrder(RankName(rank)) > source)];
    }

    /// <summary>
    /// An offer needs a successful upload, a project that is not already a lite copy, a bridge that
    /// honours the target, and at least one better rank.
    /// </summary>
    public static bool CanOffer(AvatarProject project, AvatarUploadOutcome outcome, string sourceRank, bool bridgeHonorsTargetRank) =>
        outcome == AvatarUploadOutcome.Succeeded && project.LiteVersion == null
        && bridgeHonorsTargetRank && OfferedRanks(sourceRank).Count > 0;

    /// <summary>The newest lite copy of the source still present in the library.</summary>
    public static AvatarProject? ExistingLite(AvatarProject source, IEnumerable<AvatarProject> library)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(library);
        // Copies whose folder is missing are skipped. Projects never uploaded sort last, with the
        // update time as the tie-break.
        return library
            .Where(project => project.Id != source.Id
                && project.LiteVersion?.SourceProjectId == source.Id
                && !LibraryRules.IsFolderMissing(project))
            .OrderByDescending(project => project.LastUploadedAt ?? DateTimeOffset.MinValue)
            .ThenByDescending(project => project.UpdatedAt)
            .FirstOrDefault();
    }

    public static bool AimsAtTarget(AvatarProject project, bool bridgeHonorsTargetRank) =>
        project.LiteVersion != null && project.OptimizeOnUpload && bridgeHonorsTargetRank;

    /// <summary>
    /// Only the exact lowercase wire names are recognised. Anything else yields null.
    /// </summary>
    public static string? EchoedRankName(string echoedTargetRank) => echoedTargetRank switch
    {
        "medium" => RankName(LiteRank.Medium),
        "good" => RankName(LiteRank.Good),
        _ => null,
    };

    /// <summary>The stats rated below the target rank.</summary>
    public static IReadOnlyList<BridgePerfStat> StatsBelow(BridgePerfSnapshot? snapshot, LiteRank target)
    {
        var bar = PerfStatTable.RankOrder(RankName(target));
        var stats = snapshot?.Stats;
        if (stats is null || stats.Count == 0)
            return [];
        // Stats with unknown ratings are excluded, not counted as below the target.
        return [.. stats.Where(stat => PerfStatTable.RankOrder(stat.Rating) is int order && order < bar)];
    }

    /// <summary>Turns on every upload optimization, caps the triangle target and marks the copy as a lite version.</summary>
    public static void Apply(AvatarProject copy, LiteRank rank, Guid sourceId, string sourceRank)
    {
        copy.OptimizeOnUpload = true;
        copy.PhysBoneTrimOnUpload = true;
        copy.DormantPhysBonesOnUpload = true;
        copy.SkinnedMeshMergeOnUpload = true;
        copy.LegacyDpsLightsOnUpload = true;
        copy.AudioVariantTrimOnUpload = true;
        copy.SocketBudgetOnUpload = true;
        copy.OffAtRestOnUpload = true;
        copy.CompressTexturesOnUpload = true;
        // The triangle target is capped at 70000. A preset above 70000, or one with no effective
        // number, is replaced, while a target of 50000 stays as it is.
        if (copy.DecimationTargetTriangles is null
            || DecimationPresets.EffectiveTarget(copy.DecimationTargetTriangles) is not int effective
            || effective > LiteTriangleCeiling)
            copy.DecimationTargetTriangles = LiteTriangleCeiling;
        // Setting LiteVersion marks this project as a copy, which later makes CanOffer refuse it.
        copy.LiteVersion = new LiteVersion { TargetRank = rank, SourceProjectId = sourceId, SourceRank = sourceRank };
    }

    /// <summary>Whether the reached rank meets the target; null when the reached rank is unknown.</summary>
    public static bool? Reached(LiteRank target, string reachedRank)
    {
        if (PerfStatTable.RankOrder(reachedRank) is not int reached)
            return null;
        // A better-than-target rank also counts as reached.
        return reached >= PerfStatTable.RankOrder(RankName(target));
    }
}
