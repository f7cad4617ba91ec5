using System.Linq;

namespace TELNELIN.Detection;

/// <summary>
/// The text a base searches: display name, slug and aliases, lowercased.
/// </summary>
public static class BaseSearchText
{
    /// <summary>
    /// The entry's display name wins; the database's is used only when no entry is given. Aliases
    /// come only from an entry.
    /// </summary>
    public static string For(string slug, BaseFingerprint? entry, BaseFingerprintDatabase database)
    {
        ArgumentException.ThrowIfNullOrEmpty(slug);
        ArgumentNullException.ThrowIfNull(database);

        List<string> lines =
        [
            entry?.DisplayName ?? database.DisplayNameFor(slug),
            slug,
        ];
        if (entry is not null)
            lines.AddRange(entry.Aliases);
        // Lines are newline-joined and lowercased invariantly so searches do not depend on the
        // current culture.
        return string.Join('\n', lines).ToLowerInvariant();
    }

    /// <summary>Looks the entry up by slug first.</summary>
    public static string For(string slug, BaseFingerprintDatabase database)
    {
        ArgumentException.ThrowIfNullOrEmpty(slug);
        ArgumentNullException.ThrowIfNull(database);

        // The slug match ignores case, and a missing entry falls back to the database display
        // name.
        var entry = database.Bases.FirstOrDefault(
            b => string.Equals(b.Slug, slug, StringComparison.OrdinalIgnoreCase));
        return For(slug, entry, database);
    }
}
