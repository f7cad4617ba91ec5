namespace TELNELIN.Core.History;

// Order is the replay sequence: bases and outfits first, because every later domain describes the surface they leave
// behind and a stray replayed before the base it was tuned against paints against the base's own row this time around.
public enum RecipeDomain
{
    /// <summary>
    /// Declaration order is replay order; moving a member changes what later domains paint against.
    /// </summary>
    Base,
    Outfits,
    Materials,
    BuiltIns,
    Blendshapes,
    PhysBones,
    Toggles,
    MenuOverrides,
    Transforms,
    Attachments,
    UploadSettings
}
