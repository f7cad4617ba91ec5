/*
 * Immutable record describing one shader property by name, type, flags and attributes.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Range, value, color, texture and tiling fields default to null, so callers set only those that
/// apply.
/// </summary>
public sealed record BridgeShaderProperty(
    string                 Name,
    string                 Type,
    IReadOnlyList<string>  Flags,
    IReadOnlyList<string>  Attributes,
    double?                RangeMin      = null,
    double?                RangeMax      = null,
    double?                Value         = null,
    IReadOnlyList<double>? ValueVector   = null,
    string?                ColorHex      = null,
    string?                TexturePath   = null,
    IReadOnlyList<double>? TilingOffset  = null);
