using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>Scene-path relations the ability readers share.</summary>
internal static class ScenePaths
{
    /// <summary>Whether one path is the other or lies under it, compared segment-wise.</summary>
    public static bool Overlap(string first, string second) =>
        ScenePathSegments.IsWithin(first, second) || ScenePathSegments.IsWithin(second, first);
}
