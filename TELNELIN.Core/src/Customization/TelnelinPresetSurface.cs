using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Patch a preset merges over the authored surface: float and color values
/// by key, plus keywords to switch off. A plain patch that callers
/// transform with <c>with</c>.
/// </summary>
public sealed record TelnelinPresetSurface(
    IReadOnlyDictionary<string, double>? Floats = null,
    IReadOnlyDictionary<string, string>? Colors = null,
    IReadOnlyList<string>? KeywordsOff = null);
