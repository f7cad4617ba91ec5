using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Which bone an outfit group is worn from: Head for hair, Hips for everything else.
/// </summary>
public static class OutfitBoneChoice
{
    /// <summary>
    /// These bone names are compared as they stand, so the spelling must match the avatar's bone
    /// names.
    /// </summary>
    public const string Head = "Head";
    public const string Hips = "Hips";

    public static string For(AssetCategory category)
        => category == AssetCategory.Hair ? Head : Hips;
}
