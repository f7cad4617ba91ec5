using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One outfit or part in the outfit-switch dialog, in the form the dialog needs it.
/// </summary>
public sealed record OutfitSwitchItem(
    Guid AssetId,
    string Name,
    ReasonKey? QuickClaim,
    string? Note,
    bool StartsOwnLook);

/// <summary>
/// What the outfit-switch dialog shows for an asset: the outfits and parts offered, the looks, the
/// base-clothing tick, and whether the asset has a switch at all.
/// </summary>
public sealed record OutfitSwitchOffer(
    IReadOnlyList<OutfitSwitchItem> Items,
    IReadOnlyList<OutfitSwitchLook> Looks,
    bool IncludeBaseClothing,
    bool HasSwitch);
