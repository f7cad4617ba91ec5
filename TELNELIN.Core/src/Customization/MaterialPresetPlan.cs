/*
 * Carries translated material values by kind, an optional rendering mode and a skipped count.
 */
using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Binding-independent result of translating a .lilcs into target material
/// values.
/// </summary>
public sealed partial record MaterialPresetPlan(
    IReadOnlyDictionary<string, double> Floats,
    IReadOnlyDictionary<string, string> Colors,
    IReadOnlyDictionary<string, double[]> Vectors,
    IReadOnlyDictionary<string, double[]> TextureTilings,
    LilRenderingMode? LilRenderingMode,
    int Skipped,
    IReadOnlyDictionary<string, double>? HdrIntensities = null)
{
    /// <summary>
    /// Replaces the same-named positional parameter, so an omitted or null argument yields an empty
    /// ordinal-keyed dictionary instead of null.
    /// </summary>
    public IReadOnlyDictionary<string, double> HdrIntensities { get; init; } =
        HdrIntensities ?? new Dictionary<string, double>(StringComparer.Ordinal);

    public bool IsEmpty => Count == 0;
}
