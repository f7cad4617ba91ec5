namespace TELNELIN.Core.Customization;

/// <summary>The writing bit of one shader family inside a unified control's binding set.</summary>
/// <remarks>
/// A binding names the material property it writes, its control kind, its value range, an optional shader
/// keyword, the value written when enabled, and an optional blend.
/// </remarks>
public sealed record FamilyBinding(
    string Property,
    UnifiedControlKind Kind,
    double Min = 0.0,
    double Max = 1.0,
    string? Keyword = null,
    double EnableValue = 1.0,
    string? Blend = null);
