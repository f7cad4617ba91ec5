using System;
using System.Collections.Generic;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One part the parameter editor offers: the outfit it belongs to, its path and label, the menu
/// path that already covers it, and the parameter it could adopt.
/// </summary>
public sealed record AbilityPieceChoice(
    Guid? OutfitAssetId,
    string Path,
    string DisplayName,
    string? CoveredByMenuPath,
    string? AdoptableParameter = null,
    bool AdoptableByMenuPath = false);

/// <summary>The parts of one outfit, grouped under its name.</summary>
public sealed record AbilityPieceGroup(
    Guid? OutfitAssetId,
    string OutfitName,
    IReadOnlyList<AbilityPieceChoice> Pieces);
