using System.Globalization;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Shader-inspector drawers that store an enum choice, and recovery of the
/// names and values each drawer offers from its attribute arguments.
/// </summary>
public static class ShaderEnumDrawers
{
    /// <summary>Kept closed — an enum type not listed here yields no value
    /// set rather than a guessed one.</summary>
    private static readonly Dictionary<string, (IReadOnlyList<string> Names, IReadOnlyList<double> Values)> KnownEnumTypes =
        new(StringComparer.Ordinal)
        {
            ["UnityEngine.Rendering.CullMode"] = Sequential("Off", "Front", "Back"),
            ["UnityEngine.Rendering.BlendMode"] = Sequential(
                "Zero", "One", "DstColor", "SrcColor", "OneMinusDstColor", "SrcAlpha", "OneMinusSrcColor",
                "DstAlpha", "OneMinusDstAlpha", "SrcAlphaSaturate", "OneMinusSrcAlpha"),
            // Unity's API enum, 36 cases 0..35. The 16 Logical* members sit
            // ahead of Multiply.
            ["UnityEngine.Rendering.BlendOp"] = Sequential(
                "Add", "Subtract", "ReverseSubtract", "Min", "Max", "LogicalClear", "LogicalSet", "LogicalCopy",
                "LogicalCopyInverted", "LogicalNoop", "LogicalInvert", "LogicalAnd", "LogicalNand", "LogicalOr",
                "LogicalNor", "LogicalXor", "LogicalEquivalence", "LogicalAndReverse", "LogicalAndInverted",
                "LogicalOrReverse", "LogicalOrInverted", "Multiply", "Screen", "Overlay", "Darken", "Lighten",
                "ColorDodge", "ColorBurn", "HardLight", "SoftLight", "Difference", "Exclusion", "HSLHue",
                "HSLSaturation", "HSLColor", "HSLLuminosity"),
            ["UnityEngine.Rendering.CompareFunction"] = Sequential(
                "Disabled", "Never", "Less", "Equal", "LessEqual", "Greater", "NotEqual", "GreaterEqual", "Always"),
            ["UnityEngine.Rendering.StencilOp"] = Sequential(
                "Keep", "Zero", "Replace", "IncrementSaturate", "DecrementSaturate", "Invert",
                "IncrementWrap", "DecrementWrap"),
            // Thry's own BlendOp, which stops at the logical operations.
            ["Thry.BlendOp"] = Sequential(
                "Add", "Subtract", "ReverseSubtract", "Min", "Max", "LogicalClear", "LogicalSet", "LogicalCopy",
                "LogicalCopyInverted", "LogicalNoop", "LogicalInvert", "LogicalAnd", "LogicalNand", "LogicalOr",
                "LogicalNor", "LogicalXor", "LogicalEquivalence", "LogicalAndReverse", "LogicalAndInverted",
                "LogicalOrReverse", "LogicalOrInverted"),
        };

    /// <summary>Whether the attribute names a supported enum drawer, matched
    /// by prefix (<c>ThryWideEnum(3,set_stencil,0,gray,3,auto_copy,6,delete)</c>,
    /// <c>lilEnum...</c>).</summary>
    public static bool IsEnumDrawer(string attribute) =>
        attribute.StartsWith("Enum(", StringComparison.Ordinal)
        || attribute.StartsWith("ThryWideEnum(", StringComparison.Ordinal)
        || attribute.StartsWith("KeywordEnum(", StringComparison.Ordinal)
        || attribute.StartsWith("lilEnum", StringComparison.Ordinal);

    /// <summary>
    /// Recovers the drawer's value set from its attribute arguments
    /// (<c>Enum(None,0,Front,1,Back,2)</c>, <c>KeywordEnum(Off,On)</c>,
    /// or a single argument naming a <see cref="KnownEnumTypes"/> entry).
    /// </summary>
    public static (IReadOnlyList<string> Names, IReadOnlyList<double> Values)? Parse(IEnumerable<string> attributes)
    {
        // Only the first enum-style attribute is used; later ones are ignored.
        var attribute = attributes.FirstOrDefault(IsEnumDrawer);
        var open = attribute?.IndexOf('(', StringComparison.Ordinal) ?? -1;
        if (attribute is null || open < 0 || !attribute.EndsWith(')'))
            return null;

        // Text between the first '(' and the closing ')' is split on commas, e.g. "Enum(A,0,B,1)"
        // gives A, 0, B, 1.
        var tokens = attribute[(open + 1)..^1].Split(',').Select(t => t.Trim()).ToList();
        // An empty argument, as in "Enum()" or "Enum(A,,1)", makes the whole set unreadable rather
        // than half-parsed.
        if (tokens.Count == 0 || tokens.Any(t => t.Length == 0))
            return null;

        // KeywordEnum arguments are all names, numbered 0, 1, 2 in order, and never looked up as
        // types.
        if (attribute.StartsWith("KeywordEnum(", StringComparison.Ordinal))
            return Sequential(tokens.ToArray());

        // A single argument is taken as an enum type name; if it is not in the closed table there
        // is no value set.
        if (tokens.Count == 1)
            return KnownEnumTypes.TryGetValue(tokens[0], out var known) ? known : null;

        // Past this point arguments are name,value pairs, so an odd count cannot be paired.
        if (tokens.Count % 2 != 0)
            return null;

        var names = new List<string>(tokens.Count / 2);
        var values = new List<double>(tokens.Count / 2);
        for (var i = 0; i < tokens.Count; i += 2)
        {
            // Values are read with the invariant culture so "0.5" parses the same on every
            // machine; a single bad value voids the whole set.
            if (!double.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return null;
            names.Add(tokens[i]);
            values.Add(value);
        }
        return (names, values);
    }

    /// <summary>
    /// Gives each name its position as value, e.g. Off, Front, Back become 0, 1, 2.
    /// </summary>
    private static (IReadOnlyList<string>, IReadOnlyList<double>) Sequential(params string[] names) =>
        (names, [.. Enumerable.Range(0, names.Length).Select(i => (double)i)]);
}
