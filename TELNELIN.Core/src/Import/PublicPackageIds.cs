namespace TELNELIN.Core.Import;

/// <summary>
/// The public-package classifier package ids are filtered through before
/// they are offered.
///
/// An id counts as public when it is well formed and either starts with a
/// known publisher prefix or is one of the known exact ids.
/// </summary>
public static class PublicPackageIds
{
    /// <summary>
    /// Publisher prefixes of packages treated as public. An id must
    /// be longer than its prefix to match.
    /// </summary>
    private static readonly string[] PublisherPrefixes =
    [
        "com.unity.", "com.vrchat.",
        "vrchat.blackstartx.", "nadena.dev.", "com.vrcfury.", "jp.lilxyzw.",
        "com.poiyomi.", "com.anatawa12.", "dev.limitex.", "com.ramtype0.",
        "red.sim.", "adjerry91.", "wholesome.", "wholesomevr."
    ];

    /// <summary>
    /// Exact ids of public packages with no shared publisher prefix.
    /// </summary>
    private static readonly HashSet<string> ExactIds = new(StringComparer.Ordinal)
    {
        "gogoloco"
    };

    /// <summary>
    /// Whether the id is well formed (lowercase ASCII letters, digits, '-',
    /// '.' or '_', at most 80 characters) and belongs to a public package.
    /// </summary>
    public static bool IsPublic(string packageId)
    {
        // The length and character check run first, so uppercase or oversized ids are never public
        // even when they carry a known prefix.
        if (packageId is not { Length: > 0 and <= 80 } ||
            !packageId.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c is '-' or '.' or '_'))
            return false;
        // The length test stops a bare prefix such as "com.unity." from matching itself.
        return ExactIds.Contains(packageId) || PublisherPrefixes.Any(
            prefix => packageId.StartsWith(prefix, StringComparison.Ordinal) && packageId.Length > prefix.Length);
    }

    /// <summary>The public ids among the supplied ones, distinct and ordered.</summary>
    public static IReadOnlyList<string> Of(IEnumerable<string> packageIds)
    {
        ArgumentNullException.ThrowIfNull(packageIds);
        // Ordinal distinct is enough here, since every public id is already lowercase.
        return [.. packageIds.Where(IsPublic).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)];
    }
}
