namespace TELNELIN.Core.Storage;

/// <summary>
/// Path comparisons over full paths, ignoring case and a trailing separator, the way the file
/// system the program targets compares them.
/// </summary>
public static class PathScope
{
    /// <summary>True when <paramref name="path"/> is <paramref name="root"/> or lies inside it.</summary>
    public static bool IsUnder(string path, string root)
    {
        var full = Normalize(path);
        var top = Normalize(root);
        return full.Equals(top, StringComparison.OrdinalIgnoreCase)
            || full.StartsWith(top + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True when both name the same place; false when either is null or empty.</summary>
    public static bool AreSame(string? first, string? second) =>
        !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second)
        && Normalize(first).Equals(Normalize(second), StringComparison.OrdinalIgnoreCase);

    /// <summary>True when one of the two lies inside the other, or both are the same.</summary>
    public static bool Overlaps(string first, string second) => IsUnder(first, second) || IsUnder(second, first);

    private static string Normalize(string path) =>
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
}
