/*
 * Control kinds: toggle, color, range, enum, texture, rendering mode, or HDR intensity.
 */
namespace TELNELIN.Core.Customization;

public enum UnifiedControlKind
{
    Toggle,
    Color,
    Range,
    Enum,
    Texture,
    RenderingMode,
    HdrIntensity
}
