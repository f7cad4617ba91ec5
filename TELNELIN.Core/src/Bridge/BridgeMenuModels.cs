namespace TELNELIN.Core.Bridge;

/// <summary>A menu override: the item path, whether it is hidden, an optional move target and an optional icon.</summary>
/// <param name="Path">The menu item path the override applies to.</param>
/// <param name="Hide">When true, the item is hidden.</param>
/// <param name="MoveTo">Optional target folder to move the item to.</param>
/// <param name="IconPath">Optional icon path for the item.</param>
public sealed record BridgeMenuOverrideSpec(
    string Path,
    bool Hide = false,
    string? MoveTo = null,
    string? IconPath = null)
{
}

/// <summary>Combined display inventory: the discovered menu entries plus all overrides on this avatar.</summary>
public sealed record BridgeMenuInventory(IReadOnlyList<BridgeMenuItem> Items, IReadOnlyList<BridgeMenuOverrideSpec> Overrides);

/// <summary>Result of a full override sync: how many overrides applied and the container path used.</summary>
public sealed record BridgeSyncMenuOverridesResult(int Applied, string Container);

/// <summary>
/// One avatar ability detected in its FX animator controller, with its parameters, toggled
/// objects, blendshapes and optional state, rest and toggle details.
/// </summary>
public sealed record BridgeFxAbility(
    string Source,
    string LayerName,
    string ComponentPath,
    string? MenuPath,
    IReadOnlyList<string> Parameters,
    IReadOnlyList<string> ToggledObjects,
    IReadOnlyList<BridgeFxBlendshape> Blendshapes,
    bool Saved = false,
    IReadOnlyList<BridgeFxAbilityState>? States = null,
    IReadOnlyList<string>? PairedObjects = null,
    IReadOnlyList<BridgeFxObjectRest>? ObjectsAtRest = null,
    IReadOnlyList<BridgeFxParameterDefault>? ParameterDefaults = null,
    BridgeFuryToggle? FuryToggle = null,
    double? LayerWeight = null,
    bool Incomplete = false,
    bool RemovedAtBuild = false,
    IReadOnlyList<string>? RemovedBy = null,
    bool IncompleteWeightOnly = false,
    IReadOnlyList<string>? MirroredObjects = null,
    bool? FxLayerControlSeen = null)
{
}
