namespace TELNELIN.Core.Wardrobe;

/// <summary>Wire values for <c>promote-scene</c>'s <c>rootSource</c>.</summary>
public static class SceneRootSource
{
    /// <summary>
    /// These strings cross a text boundary, so their exact spelling and case matter; All compares
    /// them ordinally.
    /// </summary>
    public const string Detection = "detection";
    public const string Picked = "picked";
    public const string Recipe = "recipe";
    /// <summary>
    /// The value used when no root source applies.
    /// </summary>
    public const string None = "none";

    /// <summary>Every accepted value, for a caller that must check one survived a text round-trip intact.</summary>
    public static IReadOnlySet<string> All { get; } =
        new HashSet<string>(StringComparer.Ordinal) { Detection, Picked, Recipe, None };
}
