namespace TELNELIN.Core.Bridge;

/// <summary>
/// One contact listed in a scene's performance view.
/// </summary>
public sealed record BridgePerfContactEntry(
    string Path,
    string Kind,
    bool LocalOnly,
    double Radius,
    string Shape,
    IReadOnlyList<string> Tags,
    bool EditorOnly,
    bool Active,
    string Owner,
    string OwnerKind);

/// <summary>
/// A single measured performance stat with its rating and limit.
/// Value and PoorLimit are null when they are not known.
/// </summary>
public sealed record BridgePerfStat(
    string Name,
    string Rating,
    double? Value = null,
    double? PoorLimit = null);

/// <summary>
/// Performance view of one scene: its validation snapshot, the platform and the
/// scene's cumulative contact reach, which is null when it is not available.
/// </summary>
public sealed record BridgeScenePerformance(
    BridgePerfSnapshot? Snapshot,
    string? Platform,
    BridgeRankReach? RankReach = null);
