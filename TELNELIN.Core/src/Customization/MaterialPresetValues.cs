/*
 * Holds material values keyed by property name, plus an optional lil rendering mode and HDR
 * intensities.
 */
namespace TELNELIN.Core.Customization;

using System;
using System.Collections.Generic;

public sealed record MaterialPresetValues(
    IReadOnlyDictionary<string, double> Floats,
    IReadOnlyDictionary<string, string> Colors,
    IReadOnlyDictionary<string, double[]> Vectors,
    IReadOnlyDictionary<string, double[]> TextureTilings,
    LilRenderingMode? LilRenderingMode = null,
    // Defaulted rather than required so callers that predate the channel keep compiling.
    IReadOnlyDictionary<string, double>? HdrIntensities = null)
{
    /// <summary>
    /// Replaces a null argument with an empty ordinal map, so readers never need a null check.
    /// </summary>
    public IReadOnlyDictionary<string, double> HdrIntensities { get; init; }
        = HdrIntensities ?? new Dictionary<string, double>(StringComparer.Ordinal);
}
