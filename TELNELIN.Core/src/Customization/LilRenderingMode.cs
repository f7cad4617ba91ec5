/*
 * Five rendering modes: opaque, cutout, and three transparent variants.
 */
namespace TELNELIN.Core.Customization;

public enum LilRenderingMode
{
    Opaque,
    Cutout,
    Transparent,
    OnePassTransparent,
    TwoPassTransparent
}
