using System.Text;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// How one GameObject path names things. A path is segments joined on <c>/</c>, and every
/// segment that holds a <c>#</c> or a backslash spells that character with a backslash.
/// One operation for writers, one for readers: the whole family derives from this pair.
/// </summary>
public static class ScenePathSegments
{
    /// <summary>The first segment — the scene's root object; the path itself without a <c>/</c>.</summary>
    public static string First(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var at = path.IndexOf('/');
        // Splits at the first '/' as written, so a '/' inside a name is read as a separator.
        return at >= 0 ? path[..at] : path;
    }

    /// <summary>
    /// The last segment as its clients read it: the '#N' index dropped, the backslash escaping
    /// un-escaped — what hierarchy members and match results print. A path whose reading
    /// would be empty is kept verbatim.
    /// </summary>
    public static string Leaf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // If there is no '/', LastIndexOf returns -1, so the segment is the whole path.
        var segment = path[(path.LastIndexOf('/') + 1)..];
        var leaf = Unescape(BaseName(segment));
        // A segment like "\\#" would read as empty after unescaping, so the path is returned
        // unchanged instead.
        return leaf.Length > 0 ? leaf : path;
    }

    /// <summary>Reads a segment back into its name: the backslash before an escaped <c>#</c> or backslash is dropped.</summary>
    public static string Unescape(string segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        // Without a backslash there is nothing to decode, so the same instance is returned.
        if (!segment.Contains('\\', StringComparison.Ordinal)) return segment;
        var filename = new StringBuilder(segment.Length);
        for (var i = 0; i < segment.Length; i++)
        {
            // One step decodes every escape: the '\' dropped, the '#' or the '\' under it kept.
            if (segment[i] == '\\' && i + 1 < segment.Length && segment[i + 1] is '#' or '\\') i++;
            filename.Append(segment[i]);
        }

        return filename.ToString();
    }

    /// <summary>
    /// The inverse of <see cref="Unescape"/>: the single GameObject-path segment rendering of an
    /// object name, escaping any <c>#</c> or backslash the name carries. This is for callers
    /// holding a name that must NAME an object, where the raw name would smuggle the segment
    /// grammar: a '#N' in a name would read as a sibling index.
    /// </summary>
    public static string Escape(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // A name with neither character is already a valid segment and is returned unchanged.
        if (!name.Contains('\\', StringComparison.Ordinal) && !name.Contains('#', StringComparison.Ordinal)) return name;
        // The extra 4 is room for a few escapes; the builder grows past it if needed.
        var filename = new StringBuilder(name.Length + 4);
        foreach (var c in name)
        {
            // '\' is escaped too: an unescaped '\' would read as the start of an escape.
            if (c == '#' || c == '\\') filename.Append('\\');
            filename.Append(c);
        }

        return filename.ToString();
    }

    /// <summary>The path of a named child under a parent path, escaping the name into its segment.</summary>
    public static string Child(string parentPath, string name)
    {
        ArgumentNullException.ThrowIfNull(parentPath);
        // An empty parent means the child is a root, so no leading '/' is added.
        return parentPath.Length == 0 ? Escape(name) : $"{parentPath}/{Escape(name)}";
    }

    /// <summary>
    /// Whether <paramref name="path"/> is the object at <paramref name="objectPath"/> or anything
    /// under it — the rule that scopes warnings and compile errors to the instance under test.
    /// The match is structural, on the segments: a prefix test alone would call
    /// <c>Sol_Decoy</c> within <c>Sol</c>.
    /// </summary>
    public static bool IsWithin(string path, string objectPath)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(objectPath);
        // An empty object path would match everything as a prefix, so it matches nothing.
        if (objectPath.Length == 0) return false;

        // The object itself, or anything under it.
        if (path.StartsWith(objectPath, StringComparison.Ordinal)
            && (path.Length == objectPath.Length || path[objectPath.Length] == '/'))
            return true;

        // Or a keyed instance at the root: a first segment carrying a '#N' index whose base name
        // is the object path.
        var head = First(path);
        // A head of "Sol#2" gives the base name "Sol". A different length means a real index was
        // dropped.
        var over = BaseName(head);
        return over.Length != head.Length && string.Equals(over, objectPath, StringComparison.Ordinal);
    }

    /// <summary>The path with its first segment replaced by <paramref name="instancePath"/>.</summary>
    public static string Rebase(string path, string instancePath)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(instancePath);
        // Keeps everything from the first '/' onward. For example, "A#2/B/C" rebased onto "X"
        // gives "X/B/C".
        return instancePath + path[First(path).Length..];
    }

    /// <summary>A segment's name without its '#N' sibling index.</summary>
    public static string BaseName(string segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        var at = segment.LastIndexOf('#');
        // Only an unescaped '#' that is not the first character and is followed by an integer of
        // at least 2 counts as an index. "Sol#1", "#3" and "Sol\\#2" keep their '#'.
        return at > 0 && !IsEscaped(segment, at) && int.TryParse(segment[(at + 1)..], out var n) && n >= 2
            ? segment[..at]
            : segment;
    }

    private static bool IsEscaped(string segment, int index)
    {
        // The same parity rule Unescape reads: an odd run of backslashes directly
        // before the '#' is an escaped literal, never a sibling index.
        var run = 0;
        for (var j = index - 1; j >= 0 && segment[j] == '\\'; j--) run++;
        // For example, "a\\\\#2" has a run of two backslashes, which is even, so the backslash
        // itself is escaped and the '#' is a real index.
        return run % 2 == 1;
    }
}
