using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;
namespace TELNELIN.App.Services;
/// <summary>
/// The base-attribution phrases the wardrobe badges and the capture detail share
/// — one copy, so the two surfaces can't drift apart.
/// </summary>
public static class BaseAttributionCopy
{
    /// <summary>
    /// Both surfaces' category line: the category, with the base it targets when
    /// there is one.
    /// </summary>
    public static string CategoryText(ILocalizedStrings strings, Asset asset, Func<string, string?>? displayName)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(asset);
        var kind = strings[$"Wardrobe_Category{asset.Category}"];
        // An empty slug means no single target base, and filing bases are used instead.
        var slug = WardrobeCompatibility.BaseSlug(asset);
        if (string.IsNullOrEmpty(slug))
        {
            // No single target base: name the one filing base, or give the count
            // when there are several.
            var bases = WardrobeCompatibility.FilingSlugs(asset);
            // Example: with filing bases "a" and "b" the line reads the category plus the count 2.
            return bases.Count switch
            {
                0 => kind,
                1 => strings.Format("Wardrobe_CategoryWithBaseFormat", kind, Name(bases[0], displayName)),
                _ => strings.Format("Wardrobe_CategoryWithSeveralBasesFormat", kind, bases.Count),
            };
        }
        return strings.Format(
            asset.Detection?.TargetBaseFromProject == true
                ? "Wardrobe_CategoryWithProjectBaseFormat"
                : "Wardrobe_CategoryWithBaseFormat",
            kind,
            TargetBases.IsUniversal(slug) ? strings["Wardrobe_BaseAny"] : Name(slug, displayName));
    }
    /// <summary>
    /// Both surfaces' base line — the target base, any base, or the filing bases
    /// joined — or null when there is nothing to say.
    /// </summary>
    public static string? TargetText(ILocalizedStrings strings, Asset asset, Func<string, string?>? displayName)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(asset);
        var target = WardrobeCompatibility.BaseSlug(asset);
        if (string.IsNullOrEmpty(target))
        {
            var filed = WardrobeCompatibility.FilingSlugs(asset);
            return filed.Count == 0
                ? null
                : string.Join(strings["Wardrobe_BaseNameSeparator"], filed.Select(s => Name(s, displayName)));
        }
        if (TargetBases.IsUniversal(target))
            return strings["Wardrobe_BaseAny"];
        var name = Name(target, displayName);
        return asset.Detection?.TargetBaseFromProject == true
            ? strings.Format("Wardrobe_ProjectSetBaseFormat", name)
            : name;
    }
    /// <summary>The localized base name, else the slug capitalized for display.</summary>
    static string Name(string slug, Func<string, string?>? displayName)
        => displayName?.Invoke(slug) ?? (char.ToUpperInvariant(slug[0]) + slug[1..]);
}
