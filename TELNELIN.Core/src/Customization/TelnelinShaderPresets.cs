/*
 * Lists the built-in shading presets as data. Each preset gives the float values to set on lilToon
 * and on Poiyomi materials, and may also list shader keywords to turn off. Each shader family is
 * addressed by its own property names.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The preset definitions the creator ships, as data. Adding another is appending to
/// this list.
/// </summary>
public static class TelnelinShaderPresets
{
    /// <summary>
    /// Three presets, each with a surface for both LilToon and Poiyomi, so AppliesTo is true for
    /// either family. SoftShading and CrispAnime set shadow border and blur on both families, each
    /// with its own values, and their lilToon surfaces also set _UseShadow to 1. MatteFlat sets
    /// rim, matcap and reflection properties to 0 on lilToon. On Poiyomi it sets two properties to
    /// 0 and also lists two keywords to turn off.
    /// </summary>
    public static IReadOnlyList<TelnelinPresetDefinition> All { get; } =
    [
        new TelnelinPresetDefinition("SoftShading", new Dictionary<ShaderFamily, TelnelinPresetSurface>
        {
            [ShaderFamily.LilToon] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_UseShadow"] = 1,
                    ["_ShadowBorder"] = 0.65,
                    ["_ShadowBlur"] = 0.5
                }),
            [ShaderFamily.Poiyomi] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_ShadowBorder"] = 0.65,
                    ["_ShadowBlur"] = 0.5
                })
        }),
        new TelnelinPresetDefinition("CrispAnime", new Dictionary<ShaderFamily, TelnelinPresetSurface>
        {
            [ShaderFamily.LilToon] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_UseShadow"] = 1,
                    ["_ShadowBorder"] = 0.5,
                    ["_ShadowBlur"] = 0.02
                }),
            [ShaderFamily.Poiyomi] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_ShadowBorder"] = 0.5,
                    ["_ShadowBlur"] = 0.02
                })
        }),
        new TelnelinPresetDefinition("MatteFlat", new Dictionary<ShaderFamily, TelnelinPresetSurface>
        {
            [ShaderFamily.LilToon] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_UseRim"] = 0,
                    ["_UseMatCap"] = 0,
                    ["_UseReflection"] = 0
                }),
            [ShaderFamily.Poiyomi] = new TelnelinPresetSurface(
                new Dictionary<string, double>
                {
                    ["_EnableRimLighting"] = 0,
                    ["_MatcapEnable"] = 0
                },
                KeywordsOff: ["_GLOSSYREFLECTIONS_OFF", "POI_MATCAP0"])
        })
    ];
}
