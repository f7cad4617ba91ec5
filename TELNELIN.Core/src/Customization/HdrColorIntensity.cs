using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Stateless translation between a family's HDR color components and a
/// single color well plus intensity: "#RRGGBBAA" + whole units. RGB keys
/// hold color multiplied by intensity, the optional blend key is written as
/// one, and alpha copies from the well.
/// </summary>
public static class HdrColorIntensity
{
    static readonly string[] Suffixes = [".x", ".y", ".z"];

    /// <summary>Exact float family keys for R, G, B.</summary>
    public static IReadOnlyList<string> ComponentKeys(string property) =>
        [..Suffixes.Select(s => property + s)];

    /// <summary>Current state, or <c>null</c> when a component has no value in any
    /// surface. Intensity is the largest component times the blend factor; color
    /// is the components divided by the largest one, else the normalized well.</summary>
    public static HdrColorState? Read(FamilyBinding binding, HdrColorSurfaces surfaces)
    {
        ArgumentNullException.ThrowIfNull(binding);
        ArgumentNullException.ThrowIfNull(surfaces);
        var fromOverride = surfaces.ColorOverrides.TryGetValue(binding.Property, out var hex)
            && TryParseHex(hex, out var wellFallback)
                ? wellFallback
                : ((double R, double G, double B, double A)?)null;
        var fromLive = surfaces.LiveColors is { } lives
            && lives.TryGetValue(binding.Property, out var liveHex)
            && TryParseHex(liveHex, out var liveWell)
                ? liveWell
                : ((double R, double G, double B, double A)?)null;
        var components = new double[3];
        for (var i = 0; i < 3; i++)
        {
            var key = binding.Property + Suffixes[i];
            double value;
            // Sources are checked in a fixed order: float override, color override, live float,
            // then live color. If a channel is found in none of them, the whole read returns null
            // rather than a partial state.
            if (surfaces.FloatOverrides.TryGetValue(key, out var over)) value = over;
            else if (fromOverride is { } fb) value = Channel(fb, i);
            else if (surfaces.LiveFloats is { } floats && floats.TryGetValue(key, out var live)) value = live;
            else if (fromLive is { } live2) value = Channel(live2, i);
            else return null;
            // Negative and non-finite values are stored as zero, so intensity is never negative
            // and the divisions below never see NaN.
            components[i] = double.IsFinite(value) ? Math.Max(0.0, value) : 0.0;
        }
        // Alpha comes only from a well: override first, then live, else opaque.
        var alpha = fromOverride?.A ?? fromLive?.A ?? 1.0;
        var intensity = Math.Max(components[0], Math.Max(components[1], components[2]));
        var (r, g, b) = intensity > 0.0
            ? (components[0] / intensity, components[1] / intensity, components[2] / intensity)
            : Normalized(fromOverride ?? fromLive);
        // Example: components (2, 1, 0) with blend 0.5 give color (1, 0.5, 0) and intensity 2 ×
        // 0.5 = 1.
        return new HdrColorState(r, g, b, alpha, intensity * Blend(binding, surfaces));
    }

    /// <summary>Builds the writes for a new well color and/or intensity: the three
    /// color keys get color times intensity (<c>null</c> keeps current; a black
    /// well keeps the current color), and the blend key, when bound, is set to one.</summary>
    public static HdrColorWrite Write(
        FamilyBinding binding,
        HdrColorState current,
        string? hex = null,
        double? intensity = null)
    {
        ArgumentNullException.ThrowIfNull(binding);
        // Only Write checks the binding kind; Read accepts any binding.
        if (binding.Kind != UnifiedControlKind.HdrIntensity)
            throw new ArgumentException($"{binding.Property} is not an HDR intensity binding", nameof(binding));
        var (r, g, b, alpha) = (current.R, current.G, current.B, current.A);
        if (hex is not null && TryParseHex(hex, out var well))
        {
            var scale = Math.Max(well.R, Math.Max(well.G, well.B));
            // A black well has no hue to scale up, so the current color stays. Its alpha is still
            // applied on the next line.
            if (scale > 0.0)
                (r, g, b) = (well.R / scale, well.G / scale, well.B / scale);
            alpha = well.A;
        }
        var value = intensity ?? current.Intensity;
        // A negative or non-finite intensity is written as zero on all three keys. A later Read
        // then reports the well color at intensity zero.
        value = double.IsFinite(value) ? Math.Max(0.0, value) : 0.0;
        var keys = ComponentKeys(binding.Property);
        var floats = new Dictionary<string, double>(StringComparer.Ordinal)
        {
            [keys[0]] = r * value,
            [keys[1]] = g * value,
            [keys[2]] = b * value,
        };
        if (binding.Blend is { } blend)
            floats[blend] = 1;
        return new HdrColorWrite(ToHex(r, g, b, alpha), floats);
    }

    /// <summary>"#RRGGBBAA" from 0-1 channels (clamped, rounded).</summary>
    public static string ToHex(double r, double g, double b, double a) =>
        string.Create(CultureInfo.InvariantCulture, $"#{Byte(r):X2}{Byte(g):X2}{Byte(b):X2}{Byte(a):X2}");

    /// <summary>Parses "#RRGGBB" or "#RRGGBBAA" into 0-1 channels; alpha defaults
    /// one. <c>false</c> for anything malformed (never throws).</summary>
    public static bool TryParseHex(string? text, out (double R, double G, double B, double A) color)
    {
        color = default;
        var span = text.AsSpan();
        // The leading '#' is optional. Only 6 or 8 hex digits are accepted.
        if (span.StartsWith("#")) span = span[1..];
        if (span.Length is not (6 or 8)
            || !byte.TryParse(span[..2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r)
            || !byte.TryParse(span[2..4], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g)
            || !byte.TryParse(span[4..6], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
            return false;
        byte a = 255;
        if (span.Length == 8 && !byte.TryParse(span[6..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a))
            return false;
        color = (r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        return true;
    }

    /// <summary>Blend key value clamped to 0-1, defaulting to one; non-finite
    /// values count as absent.</summary>
    static double Blend(FamilyBinding binding, HdrColorSurfaces surfaces)
    {
        if (binding.Blend is not { } key) return 1.0;
        double? value = surfaces.FloatOverrides.TryGetValue(key, out var over)
            ? over
            : surfaces.LiveFloats is { } floats && floats.TryGetValue(key, out var live) ? live : null;
        // An override wins even when it is non-finite. In that case the result is 1, and the live
        // value is not consulted.
        return value is { } v && double.IsFinite(v) ? Math.Clamp(v, 0.0, 1.0) : 1.0;
    }

    /// <summary>
    /// Any index other than 0 or 1 maps to blue. The callers pass only 0 to 2.
    /// </summary>
    static double Channel((double R, double G, double B, double A) color, int index) => index switch
    {
        0 => color.R,
        1 => color.G,
        _ => color.B,
    };

    /// <summary>Color scaled so its largest channel is one; white when unknown
    /// or black.</summary>
    static (double R, double G, double B) Normalized((double R, double G, double B, double A)? color)
    {
        if (color is not { } c) return (1, 1, 1);
        var max = Math.Max(c.R, Math.Max(c.G, c.B));
        return max > 0.0 ? (c.R / max, c.G / max, c.B / max) : (1.0, 1.0, 1.0);
    }

    /// <summary>Rounded 0-255 from a 0-1 channel (non-finite treated as zero).</summary>
    static int Byte(double channel) =>
        (int)Math.Round(Math.Clamp(double.IsFinite(channel) ? channel : 0.0, 0.0, 1.0) * 255.0, MidpointRounding.AwayFromZero);
}

/// <summary>Current well color plus separate whole intensity.</summary>
public readonly record struct HdrColorState(double R, double G, double B, double A, double Intensity)
{
    /// <summary>Well color as "#RRGGBBAA".</summary>
    public string Hex => HdrColorIntensity.ToHex(R, G, B, A);
}

public sealed record HdrColorSurfaces(
    IReadOnlyDictionary<string, double> FloatOverrides,
    IReadOnlyDictionary<string, string> ColorOverrides,
    // Live evaluated values, consulted after the overrides.
    IReadOnlyDictionary<string, double>? LiveFloats,
    IReadOnlyDictionary<string, string>? LiveColors);

/// <summary>The writes composing one well transition: the well color plus the
/// three RGB keys and, when bound, the blend key.</summary>
public sealed record HdrColorWrite(
    string Hex,
    IReadOnlyDictionary<string, double> Floats);
