/*
 * Immutable positional records with value equality that carry blendshape data: per-renderer state
 * with named weights, weight specs grouped by renderer path, sync counts with stale entries,
 * refused paths with reasons, and a scene save flag.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeRefusedPath(
    string Path,
    string Reason);

/// <summary>
/// Record equality on Shapes calls the list object's own Equals, which for arrays and List&lt;T&gt;
/// is reference identity, so equal contents in separate lists compare unequal.
/// </summary>
public sealed record BridgeRendererBlendshapeState(
    string Path,
    string Name,
    bool Active,
    IReadOnlyList<BridgeBlendshapeState> Shapes);

public sealed record BridgeBlendshapeState(
    string Name,
    float Weight,
    bool Reserved);

public sealed record BridgeBlendshapeRendererSpec(
    string Path,
    IReadOnlyList<BridgeBlendshapeWeightSpec> Weights);

public sealed record BridgeBlendshapeWeightSpec(
    string Name,
    float Value);

public sealed record BridgeSyncBlendshapesResult(
    int Applied,
    int Restored,
    string Container,
    IReadOnlyList<BridgeStaleBlendshape> Stale);

public sealed record BridgeStaleBlendshape(
    string Path,
    string Name);

public sealed record BridgeSceneSaveResult(
    string Path,
    bool Saved);
