using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>A section of the Advanced settings tree: an identifier, its
/// English/Japanese labels, the shader property, keyword and value that
/// enable it, its rows and its child sections.</summary>
public sealed record AdvancedTreeSection(
    // Section identifier; "__other" is the residual section.
    string Id,
    // EN/JA = our UI translations.
    string LabelEn,
    string LabelJa,
    string EnableProperty,
    string EnableKeyword,
    double? EnableValue,
    IReadOnlyList<AdvancedTreeRow> Rows)
{
    /// <summary>
    /// The Id of the residual section, which holds rows not placed in any other section.
    /// </summary>
    public const string OtherId = "__other";
    /// <summary>
    /// This defaults to empty rather than null, so a leaf section can be walked without null
    /// checks.
    /// </summary>
    public IReadOnlyList<AdvancedTreeSection> Children { get; init; } = [];
}

public sealed record AdvancedTreeRow(
    TELNELIN.Core.Bridge.BridgeShaderProperty Property,
    string Control,
    string LabelEn,
    string LabelJa,
    IReadOnlyList<string> EnumOptions,
    IReadOnlyList<double> EnumValues,
    double? Min,
    double? Max);
