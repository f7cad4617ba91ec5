/*
 * Records one material's shader family, effective shader name, override maps for floats, colors,
 * vectors and tilings, live float and color values, and the bridge description.
 */
namespace TELNELIN.Core.Customization;

using System.Collections.Generic;
using TELNELIN.Core.Bridge;

public sealed record MaterialPresetSource(
    ShaderFamily Family,
    string EffectiveShaderName,
    IReadOnlyDictionary<string, double> FloatOverrides,
    IReadOnlyDictionary<string, string> ColorOverrides,
    IReadOnlyDictionary<string, double[]> VectorOverrides,
    IReadOnlyDictionary<string, double[]> TilingOverrides,
    IReadOnlyDictionary<string, double> LiveFloats,
    IReadOnlyDictionary<string, string> LiveColors,
    BridgeMaterialDescription Description);
