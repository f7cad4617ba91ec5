/*
 * Shader families GetShaderPresetsAsync takes, with Unknown as the zero default.
 */
namespace TELNELIN.Core.Customization;

public enum ShaderFamily
{
    Unknown,
    LilToon,
    Poiyomi,
    Uts,
    Sunao
}
