/*
 * Immutable records carrying GoGoLoco data: a state snapshot of instances and descriptor layers,
 * the outcome of setting a variant, a kept socket with its reason, and lollipop colors.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeStandardSocketKept(string Name, string Reason);

public sealed record BridgeGoGoLocoInstance(string Path, string Name, GoGoLocoVariant Variant,
    string Flavor, bool FromPrefabContents, bool TelnelinLanded);

/// <summary>
/// DisabledByTelnelin is a count, not a flag; zero means no instances were disabled.
/// </summary>
public sealed record BridgeGoGoLocoState(
    GoGoLocoVariant Variant,
    IReadOnlyList<BridgeGoGoLocoInstance> Instances,
    bool InDescriptor,
    IReadOnlyList<string> DescriptorLayers,
    bool PackageInstalled,
    int DisabledByTelnelin);

/// <summary>
/// Record equality compares these lists by reference, so two results holding equal items can still
/// be unequal.
/// </summary>
public sealed record BridgeGoGoLocoSetResult(GoGoLocoVariant Variant, bool Unchanged,
    string LandedPath, IReadOnlyList<BridgeGoGoLocoInstance> Removed,
    IReadOnlyList<BridgeGoGoLocoInstance> Disabled,
    IReadOnlyList<BridgeGoGoLocoInstance> Restored, IReadOnlyList<string> Stale);

/// <summary>
/// Only Tip may be null; the other three colors are required.
/// </summary>
public sealed record BridgeLollipopColors(string Base, string Highlight, string Shadow, string? Tip);
