namespace TELNELIN.Core.Bridge;

/// <summary>Both directions of the live joint sync in one result.</summary>
public sealed record BridgeSyncTransformsResult(
    int Applied,
    int Restored,
    string Container,
    IReadOnlyList<string> StalePaths,
    IReadOnlyList<BridgeFollowedTransform>? Followed = null);
