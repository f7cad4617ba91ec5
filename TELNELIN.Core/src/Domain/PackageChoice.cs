using System.Text;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Domain;

/// <summary>
/// The importable packages of one archive, and how they are ordered and labelled when offered to a user.
/// </summary>
public sealed partial class PackageChoice
{
    /// <summary>
    /// The archive this package list was read from.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    public IList<string> Packages { get; set; } = new List<string>();

    /// <summary>
    /// True by default, until a check of the packages' GUIDs finds otherwise.
    /// </summary>
    public bool SameGuids { get; set; } = true;

    /// <returns>
    /// The packages that aren't add-ons first, then the add-ons; within each, newest version first and packages with no version last, ties by path.
    /// </returns>
    public static IReadOnlyList<string> Order(IEnumerable<string> packages)
    {
        // Duplicates collapse to one entry by exact spelling, so "A.unitypackage" and
        // "a.unitypackage" both stay.
        ArgumentNullException.ThrowIfNull(packages);
        var list = new List<string>();
        // OrderBy on a bool puts false first, so non-add-ons lead; the descending version sort
        // with the comparer's null-lowest rule sends unversioned packages after versioned ones.
        list.AddRange(packages
            .Distinct(StringComparer.Ordinal)
            .OrderBy(IsAddOnPath)
            .ThenByDescending(PathVersion, VersionComparer.Instance)
            .ThenBy(p => p, StringComparer.Ordinal));
        return list;
    }

    sealed class VersionComparer : IComparer<IReadOnlyList<int>>
    {
        public static readonly VersionComparer Instance = new();

        // Compares position by position; a missing position ranks below any number, and a missing version below any version.
        public int Compare(IReadOnlyList<int>? x, IReadOnlyList<int>? y)
        {
            // A null version ranks lowest, so the descending sort places it last.
            if (x is null || y is null)
                return x is null ? (y is null ? 0 : -1) : 1;
            for (var i = 0; i < Math.Max(x.Count, y.Count); i++)
            {
                // A missing position counts as -1, so "1.2" ranks below "1.2.0" and the longer,
                // more specific version sorts first.
                var a = i < x.Count ? x[i] : -1;
                var b = i < y.Count ? y[i] : -1;
                if (a != b)
                    return a.CompareTo(b);
            }
            return 0;
        }
    }

    /// <summary>
    /// The version in <paramref name="package"/>'s own file name, or in its nearest folder's where the file name has none.
    /// </summary>
    public static IReadOnlyList<int>? PathVersion(string package)
    {
        ArgumentNullException.ThrowIfNull(package);
        // Only the folder entries are searched here; the last entry is the file, which DisplayName
        // covers.
        var parts = package.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (Version(DisplayName(package)) is { } inFile)
            return inFile;
        // The nearest folder wins: for "Outfit v2/Extras v1/x.unitypackage" the result is [1].
        for (var i = parts.Length - 2; i >= 0; i--)
            if (Version(parts[i]) is { } inFolder)
                return inFolder;
        return null;
    }

    /// <returns>
    /// Whether <paramref name="package"/>'s file name, or any of its folders' names, marks it an add-on.
    /// </returns>
    public static bool IsAddOnPath(string package)
    {
        ArgumentNullException.ThrowIfNull(package);
        var parts = package.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        // The file entry is left out of the folder scan because DisplayName already checked it
        // without its extension.
        return IsAddOn(DisplayName(package)) || parts.SkipLast(1).Any(IsAddOn);
    }

    /// <returns>
    /// <paramref name="package"/>'s file name without its extension.
    /// </returns>
    public static string DisplayName(string package)
    {
        ArgumentNullException.ThrowIfNull(package);
        // Backslashes become '/' so Windows-style archive paths split the same way on every
        // platform.
        var fileName = System.IO.Path.GetFileName(package.Replace('\\', '/'));
        // The ".unitypackage" suffix is cut case-insensitively; any other file loses just its last
        // extension.
        return fileName.EndsWith(".unitypackage", StringComparison.OrdinalIgnoreCase)
            ? fileName[..^".unitypackage".Length]
            : System.IO.Path.GetFileNameWithoutExtension(fileName);
    }

    /// <returns>
    /// <paramref name="package"/>'s display name, suffixed with its folder in the archive where more than one of <paramref name="siblings"/> shares that name.
    /// </returns>
    public static string Label(string package, IEnumerable<string> siblings)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(siblings);
        var name = DisplayName(package);
        // Null only for a root-level entry, which then gets no suffix even when its name repeats.
        var folder = System.IO.Path.GetDirectoryName(package.Replace('\\', '/'))?.Replace('\\', '/');
        // The package counts itself when it appears among the siblings, so two packages of the
        // same name each get their folder added.
        return siblings.Count(s => string.Equals(DisplayName(s), name, StringComparison.Ordinal)) > 1 &&
               !string.IsNullOrEmpty(folder)
            ? $"{name} ({folder})"
            : name;
    }

    /// <summary>
    /// Whether <paramref name="name"/> — a file name or a folder's — marks an add-on.
    /// </summary>
    public static bool IsAddOn(string name) => AddOnPattern().IsMatch(name);

    /// <summary>
    /// The first number in <paramref name="name"/> that reads as a version: "v"-prefixed or dot/underscore-separated, not right after a tool's name, and not a date.
    /// </summary>
    public static IReadOnlyList<int>? Version(string name)
    {
        ArgumentNullException.ThrowIfNull(name);

        // Full-width digits and letters read as their plain forms.
        var normalized = name.Normalize(NormalizationForm.FormKC);
        foreach (Match match in VersionPattern().Matches(normalized))
        {
            // A prefixed number that mixes dots and underscores keeps what comes before its first underscore.
            var preceded = match.Groups["pnumber"].Success;
            var raw = preceded ? match.Groups["pnumber"].Value : match.Groups["number"].Value;
            if (preceded && raw.Contains('.', StringComparison.Ordinal))
                raw = raw.Split('_')[0];

            // A bare number without separators is no version, nor is one right after a tool's name.
            var stamped = raw.Contains('.', StringComparison.Ordinal) || raw.Contains('_', StringComparison.Ordinal);
            // The text before the match is checked, so "Unity2022.3" is skipped while "Outfit 2.1"
            // is kept.
            if ((!stamped && !preceded) ||
                ToolPrefixPattern().IsMatch(normalized[..match.Index]))
                continue;

            // A part too big for int, which only an overlong digit run gives, reads as 0 and does
            // not throw.
            var numbers = raw.Split('.', '_')
                .Select(n => int.TryParse(n, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var v)
                    ? v
                    : 0)
                .ToArray();

            // A separated number that starts with a year is a date.
            if (stamped && numbers[0] is >= 2017 and <= 2099)
                continue;

            // Only the first qualifying match counts; later numbers in the name are never looked
            // at.
            return numbers;
        }
        return null;
    }

    /// <summary>
    /// The pattern matches anywhere in the name, so "options" and "patchwork" count as add-ons too.
    /// </summary>
    [GeneratedRegex(
        @"add[\s_\-]?on|アドオン|nsfw|r-?18|オプション|追加|option|dlc|差分|patch",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex AddOnPattern();

    // A "v", "ver" or "version"-prefixed number with dot or underscore separators, or a bare dotted number,
    // neither glued to a digit or dot before nor to a digit after.
    [GeneratedRegex(
        @"(?<![\d.])(?:v(?:er(?:sion)?)?[\s._]?(?<pnumber>\d+(?:[._]\d+)*)|(?<number>\d+(?:\.\d+)*))(?!\d)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex VersionPattern();

    // A tool's name at the end of the text, optionally followed by one separator: "unity", "sdk_".
    [GeneratedRegex(@"(unity|sdk)[\s_\-]?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ToolPrefixPattern();
}
