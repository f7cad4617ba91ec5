using System.Collections.Generic;
using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

/// <summary>
/// One group in the Studio Wardrobe panel: a count label and the
/// wardrobe asset view-models belonging to it.
/// </summary>
public sealed class StudioWardrobeGroup
{
    /// <summary>
    /// Both arguments are stored as given, with no null check, copy or validation, so the label
    /// need not match Items.Count.
    /// </summary>
    public StudioWardrobeGroup(string countLabel, IReadOnlyList<WardrobeAssetViewModel> items)
    {
        CountLabel = countLabel;
        Items = items;
    }

    public string CountLabel { get; }

    /// <summary>
    /// Holds the caller's list reference; changes made by whoever owns that list show through here.
    /// </summary>
    public IReadOnlyList<WardrobeAssetViewModel> Items { get; }
}
