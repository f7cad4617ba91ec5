using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>One standard preset: a display id, the chain categories it applies to, and its VRC PhysBone values
/// (the unit fractions are 0–1; limit angle and radius are the component's metre/degree values).</summary>
public sealed record PhysBonePresetDefinition(
    string Id,
    ChainCategory[] Categories,
    double Pull,
    double Spring,
    double Immobile,
    double Gravity,
    string LimitType,
    double MaxAngleX,
    double Radius,
    bool AllowGrabbing
);

/// <summary>The compiled-in standard-preset catalogue and the translation from the persisted selection to the bridge
/// payload.</summary>
public static class PhysBonePresetCatalog
{
    /// <summary>The persisted id of the simplified Advanced values — <see cref="PhysBoneSelection.PresetId"/>'s
    /// value for a "Custom" selection (resolved through <see cref="PhysBoneSelection.Custom"/>).</summary>
    public const string CustomPresetId = "custom";

    /// <summary>The compiled-in standard presets. ids are persisted, append only.</summary>
    public static readonly IReadOnlyList<PhysBonePresetDefinition> Presets =
    [
        new("hair-soft", [ChainCategory.Hair, ChainCategory.Other],
            Pull: 0.35, Spring: 0.65, Immobile: 0.6, Gravity: 0, "none", 0, 0.02, true),
        new("hair-bouncy", [ChainCategory.Hair, ChainCategory.Other],
            Pull: 0.45, Spring: 0.9, Immobile: 0.3, Gravity: 0, "none", 0, 0.02, true),
        new("hair-stiff", [ChainCategory.Hair, ChainCategory.Other],
            Pull: 0.7, Spring: 0.35, Immobile: 0.85, Gravity: 0, "none", 0, 0.02, true),
        new("skirt", [ChainCategory.Skirt],
            Pull: 0.12, Spring: 0.25, Immobile: 0.7, Gravity: 0.05, "angle", 45, 0.015, false),
        new("tail", [ChainCategory.Tail, ChainCategory.Other],
            Pull: 0.25, Spring: 0.55, Immobile: 0.15, Gravity: 0.02, "none", 0, 0.02, true),
        new("ears", [ChainCategory.Ears, ChainCategory.Other],
            Pull: 0.55, Spring: 0.45, Immobile: 0.5, Gravity: 0, "none", 0, 0.015, true),
    ];

    /// <summary>Find a preset by its persisted id (ordinal — ids are stable, no culture meaning). A "Custom"
    /// selection names no catalogue entry: its values travel on the selection (<see cref="CustomPresetId"/>).</summary>
    public static PhysBonePresetDefinition? Find(string presetId) =>
        Presets.FirstOrDefault(p => string.Equals(p.Id, presetId, StringComparison.Ordinal));

    /// <summary>The presets applicable to a category — the wearable list narrows to these.</summary>
    public static IReadOnlyList<PhysBonePresetDefinition> For(ChainCategory category) =>
        Presets.Where(p => p.Categories.Contains(category)).ToList();

    /// <summary>Translate the persisted selection plus the catalogue into the bridge payload; null when the
    /// selection is stale — its preset id missing from the catalogue, or a custom selection without its values.
    /// </summary>
    public static BridgePhysBonePresetSpec? ToSpec(
        PhysBoneSelection selection
    ) =>
        string.Equals(selection.PresetId, CustomPresetId, StringComparison.Ordinal)
            ? selection.Custom is not { } c
                ? null
                : new BridgePhysBonePresetSpec(
                    selection.RootPath,
                    selection.ReplaceAsset,
                    c.Pull,
                    c.Spring,
                    0,
                    c.Gravity,
                    c.Gravity > 0 ? 1 : 0,
                    c.Immobile,
                    c.LimitAngle is null ? "none" : "angle",
                    c.LimitAngle ?? 0,
                    c.LimitAngle ?? 0,
                    c.Radius,
                    0,
                    c.AllowGrabbing,
                    AllowPosing: c.AllowPosing,
                    "simplified")
            : Find(selection.PresetId) is not { } p
                ? null
                : new BridgePhysBonePresetSpec(
                    selection.RootPath,
                    selection.ReplaceAsset,
                    p.Pull,
                    p.Spring,
                    0,
                    p.Gravity,
                    p.Gravity > 0 ? 1 : 0,
                    p.Immobile,
                    p.LimitType,
                    p.MaxAngleX,
                    p.MaxAngleX,
                    p.Radius,
                    0,
                    p.AllowGrabbing,
                    AllowPosing: true,
                    "simplified");
}
