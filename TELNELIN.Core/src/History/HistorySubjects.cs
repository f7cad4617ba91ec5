using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.History;

/// <summary>
/// Naming helpers for <see cref="HistoryStep" /> subjects.
/// </summary>
public static class HistorySubjects {
    /// <summary>Final path segment, or an empty string for an empty path.</summary>
    public static string Leaf(string path) => string.IsNullOrEmpty(path) ? string.Empty : ScenePathSegments.Leaf(path);
}
