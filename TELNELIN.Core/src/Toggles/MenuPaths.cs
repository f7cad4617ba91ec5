namespace TELNELIN.Core.Toggles;

/// <summary>
/// Pure helpers for menu paths: segment escaping and path algebra.
/// Names containing '/' are stored with a backslash escape
/// (<c>\/</c>); an escaped separator does not split segments.
/// </summary>
public static class MenuPaths
{
    /// <summary>Escapes a menu segment for storage inside a path; not idempotent (escape each raw name exactly once).</summary>
    public static string Escape(string segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        // Not reversible for names with a backslash before a slash, e.g. "a\/b" escapes to "a\\/b"
        // and unescapes to "a\/b".
        return segment.Replace("/", "\\/");
    }

    /// <summary>Unescapes one path segment back to its menu display name.</summary>
    public static string Unescape(string segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        return segment.Replace("\\/", "/");
    }

    /// <summary>The parent path of a full path, or <see cref="string.Empty"/> for a top-level entry.</summary>
    public static string Parent(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var i = LastSeparator(path);
        // A path starting with "/" splits at index 0, giving an empty parent.
        return i < 0 ? string.Empty : path[..i];
    }

    /// <summary>The display name of a full path's last segment.</summary>
    public static string Leaf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var i = LastSeparator(path);
        // Only the last segment is unescaped, e.g. "Menu/On\/Off" yields "On/Off".
        return Unescape(i < 0 ? path : path[(i + 1)..]);
    }

    /// <summary>Appends a raw display name to a path, escaping it for storage.</summary>
    /// <remarks>
    /// <paramref name="leaf"/> is the <em>display</em> name and is escaped
    /// here — never pass an already-escaped segment.
    /// </remarks>
    public static string Join(string parent, string leaf)
    {
        ArgumentNullException.ThrowIfNull(parent);
        // An empty parent yields a top-level path with no leading separator.
        return parent.Length == 0 ? Escape(leaf) : $"{parent}/{Escape(leaf)}";
    }

    /// <summary>The segments along a full path, first to last, still escaped.</summary>
    public static IReadOnlyList<string> Segments(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        if (path.Length == 0)
            return [];
        List<string> segments = [];
        var start = 0;
        for (var i = 0; i < path.Length; i++)
        {
            // A slash after a backslash stays inside its segment; e.g. "A/B\/C" splits into "A"
            // and "B\/C".
            if (path[i] != '/' || i != 0 && path[i - 1] == '\\')
                continue;
            segments.Add(path[start..i]);
            start = i + 1;
        }
        // The last segment is always added, so a trailing separator yields an empty final segment.
        segments.Add(path[start..]);
        return segments;
    }

    /// <summary>
    /// Whether <paramref name="path"/> is <paramref name="ancestor"/> or
    /// lies on a descendant branch of it — string containment, no layout
    /// knowledge. An empty ancestor covers everything (the tree root).
    /// </summary>
    public static bool IsSelfOrDescendant(string path, string ancestor)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(ancestor);
        return ancestor.Length == 0
            || string.Equals(path, ancestor, StringComparison.Ordinal)
            || path.StartsWith(ancestor, StringComparison.Ordinal)
                && path.Length > ancestor.Length
                && path[ancestor.Length] == '/';
    }

    /// <summary>
    /// Whether every segment carries text; an empty path is well formed.
    /// </summary>
    public static bool IsWellFormed(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // Whitespace-only segments fail, as do empty ones from "//" or a trailing '/'.
        return path.Length == 0 || Segments(path).All(s => !string.IsNullOrWhiteSpace(Unescape(s)));
    }

    private static int LastSeparator(string path)
    {
        for (var i = path.Length - 1; i >= 0; i--)
        {
            if (path[i] == '/' && (i == 0 || path[i - 1] != '\\'))
                return i;
        }
        return -1;
    }
}
