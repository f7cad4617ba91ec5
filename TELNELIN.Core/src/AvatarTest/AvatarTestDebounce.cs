using System.Text.Json;

namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// The word an avatar test start sends for the project's gesture debounce mode.
/// </summary>
public static class AvatarTestDebounce
{
    /// <summary>
    /// Null for the default mode (the enum's zero value), so the bridge keeps its own; otherwise the
    /// mode's name in camelCase.
    /// </summary>
    public static string? Token<TMode>(TMode mode) where TMode : struct, Enum =>
        EqualityComparer<TMode>.Default.Equals(mode, default) ? null : JsonNamingPolicy.CamelCase.ConvertName(mode.ToString());
}
