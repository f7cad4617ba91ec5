/*
 * Role a color plays: main, shade, outline, emission, or other.
 */
namespace TELNELIN.Core.Customization;

public enum ColorRole
{
    Main,
    Shade,
    Outline,
    Emission,
    Other
}
