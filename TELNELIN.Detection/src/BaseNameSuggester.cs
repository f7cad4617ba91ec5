using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>
/// Suggests a base name for a package from its display name or its package file names.
/// </summary>
public static partial class BaseNameSuggester
{
    /// <summary>
    /// The best base guess for a package, or null when nothing non-empty survives.
    /// </summary>
    /// <param name="displayName">The display name, or null.</param>
    /// <param name="packageFileNames">File names of the package's entries.</param>
    public static string? Suggest(string? displayName, IEnumerable<string> packageFileNames)
    {
        ArgumentNullException.ThrowIfNull(packageFileNames);

        if (displayName is not null)
        {
            // A quoted segment in the title is tried first, since it is taken as the explicit base
            // name.
            var quoted = QuotedSegment().Match(displayName);
            if (quoted.Success)
            {
                var inner = Plausible(quoted.Groups[1].Value.Trim());
                if (inner is not null)
                    return inner;
            }
        }

        // Files are tried in enumeration order and the first plausible stem wins, so order
        // matters.
        foreach (var fileName in packageFileNames)
        {
            var stem = CleanVersionNoise(Path.GetFileNameWithoutExtension(fileName));
            if (Plausible(stem) is { } usable)
                return usable;
        }

        // The display name is the last resort, with 【…】 bracket text removed before cleaning.
        return displayName is null
            ? null
            : Plausible(CleanVersionNoise(BracketNoise().Replace(displayName, "").Trim()));
    }

    private static string CleanVersionNoise(string name)
    {
        // Edition is stripped on both sides of the version, so "Foo_v1.2_quest" and
        // "Foo_quest_v1.2" both reduce to "Foo".
        var cleaned = EditionSuffix().Replace(name, "");
        cleaned = VersionSuffix().Replace(cleaned, "");
        cleaned = EditionSuffix().Replace(cleaned, "");
        // Separators left at either end by the removed suffixes are trimmed.
        return cleaned.Trim(' ', '_', '-', '.');
    }

    private static string? Plausible(string candidate)
    {
        var length = candidate.Length;
        // Anything longer than 40 characters or without a letter, such as "1.0", is rejected.
        return length is >= 1 and <= 40 && candidate.Any(char.IsLetter) ? candidate : null;
    }

    [GeneratedRegex(@"[「『“""]([^」』”""]{1,40})[」』”""]")]
    private static partial Regex QuotedSegment();

    /// <summary>
    /// Only a trailing version is removed; the number needs no prefix, so "Model2" also becomes
    /// "Model".
    /// </summary>
    [GeneratedRegex(@"[\s_\-.]*(?:(?<![a-z])(?:ver\.?|version|v))?[\s_\-.]*\d+(?:[._]\d+)*[a-z]?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex VersionSuffix();

    [GeneratedRegex(@"[\s_\-]+(?:pc|quest)$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex EditionSuffix();

    [GeneratedRegex(@"【[^】]*】")]
    private static partial Regex BracketNoise();
}
