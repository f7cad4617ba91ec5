using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// A chosen edition selection reduced to what the dialog surfaces: the consequence
/// lines plus the one overwrite warning. A one-line projection of a
/// <see cref="TELNELIN.Core.Wardrobe.EditionLoss"/>, named after the view that renders it.
/// </summary>
/// <param name="Loss">What turning the selected editions off would cost and restore.</param>
public sealed record EditionPreview(EditionLoss Loss);
