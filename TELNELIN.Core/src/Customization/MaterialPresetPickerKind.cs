/*
 * Which picker a material preset value needs: scalar, color, vector, tiling, mode or HDR.
 */
namespace TELNELIN.Core.Customization;

public enum MaterialPresetPickerKind
{
    Scalar,
    Color,
    Vector,
    Tiling,
    LilRenderingMode,
    HdrIntensity
}
