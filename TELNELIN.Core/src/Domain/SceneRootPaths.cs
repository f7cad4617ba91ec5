using System.Globalization;
using System.Text;

namespace TELNELIN.Core.Domain;

/// <summary>
/// The spelling of a scene root's path: its escaped name, with a '#n' occurrence count for a repeated name.
/// </summary>
public static class SceneRootPaths
{
    /// <summary>
    /// The path-segment a root takes among its named brothers: its own spelling escaped, with the second-and-later occurrence of a name additionally keeping the '#' occurrence count that tells it from the first.
    /// </summary>
    public static string Segment(string name, int occurrence)
    {
        ArgumentNullException.ThrowIfNull(name);
        var segment = Bridge.ScenePathSegments.Escape(name);
        // Occurrence 0, 1 or a negative gives the bare segment, so "Hat" comes before "Hat#2".
        return occurrence <= 1 ? segment : $"{segment}#{occurrence}";
    }

    /// <summary>
    /// The name a root's path segment decodes to: its '\' escapes read back and any '#n' occurrence count dropped.
    /// </summary>
    public static string NameOf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var name = new StringBuilder(path.Length);
        for (var i = 0; i < path.Length; i++)
        {
            var ch = path[i];
            // A trailing lone '\' has nothing to escape and is kept as is.
            if (ch == '\\' && i + 1 < path.Length)
                name.Append(path[++i]);
            else if (ch == '#' && name.Length > 0 && i + 1 < path.Length &&
                     int.TryParse(path.AsSpan(i + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var count) &&
                     count >= 2)
                break;
            else
                name.Append(ch);
        }
        return name.ToString();
    }

    /// <summary>
    /// The occurrence count the path carries after its name: 1 where it carries none.
    /// </summary>
    public static int OccurrenceOf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var name = NameOf(path);
        // Reads the count after the re-escaped name; for "Hat#3" the name "Hat" gives a segment of
        // length 3, so the text from index 4 gives 3.
        return path.Length > Segment(name, 1).Length && int.TryParse(path.AsSpan(Segment(name, 1).Length + 1),
            NumberStyles.None, CultureInfo.InvariantCulture, out var count) && count >= 2 ? count : 1;
    }

    /// <summary>
    /// The path with its name decoded as a YAML scalar and spelled again with its occurrence count.
    /// </summary>
    public static string Decoded(string path)
    {
        // Decode works on the unescaped name, and Segment escapes it again afterwards.
        var decoded = UnityYamlScalar.Decode(NameOf(path));
        return Segment(decoded, OccurrenceOf(path));
    }

    /// <summary>
    /// Whether the path's label would need quoting as a YAML scalar — a leading indicator, quote or space, a trailing space, or ": " or " #" within. An empty path needs none.
    /// </summary>
    public static bool QuotedInYaml(string path) =>
        !string.IsNullOrEmpty(path) && Label(path) is { } subpath &&
        (subpath.Length > 0 && ("[]{}#*&!@|>%`'\" ".Contains(subpath[0], StringComparison.Ordinal) ||
                                subpath[^1] == ' ' || subpath.Contains(": ", StringComparison.Ordinal) ||
                                subpath.Contains(" #", StringComparison.Ordinal)));

    /// <summary>
    /// The label the path-segment was shown to the user for: its '\' escapes read as the spelling itself, and a '#'-ordinal segment as a count in parentheses.
    /// </summary>
    public static string Label(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var name = new StringBuilder(path.Length);
        for (var i = 0; i < path.Length; i++)
        {
            var ch = path[i];
            if (ch == '\\' && i + 1 < path.Length)
                name.Append(path[++i]);
            else if (ch == '#' && name.Length > 0 && i + 1 < path.Length &&
                     int.TryParse(path.AsSpan(i + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var count) &&
                     count >= 2)
                return $"{name} ({count})";
            else
                name.Append(ch);
        }
        return name.ToString();
    }
}
