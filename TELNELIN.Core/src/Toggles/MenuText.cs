using System.Text.RegularExpressions;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// Plain-text form of menu names: rich-text markup tags are stripped and
/// whitespace collapsed, so consumers that list or match menu names see
/// the plain form.
/// </summary>
public static partial class MenuText
{
    /// <summary>
    /// A menu entry's name with the markup sweep applied, or
    /// <see cref="string.Empty"/> when nothing but markup was there.
    /// </summary>
    public static string Display(string name) => string.IsNullOrEmpty(name)
        ? string.Empty
        : Whitespace().Replace(Tags().Replace(name, string.Empty), " ").Trim();

    // The closed set of rich-text tags and hash colours, opening or closing.
    [GeneratedRegex(@"<(?:/?(?:b|i|u|s|br|size|color|colour|line-height|voffset|sup|sub|mark|font|font-weight|material|quad|sprite|align|alpha|cspace|indent|line-indent|link|lowercase|uppercase|smallcaps|margin|margin-left|margin-right|mspace|nobr|noparse|page|pos|rotate|space|strikethrough|style|width|gradient)(?:\s*=[^<>]*|\s[^<>]*)?|#[0-9a-fA-F]{3,8})\s*/?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex Tags();

    // Collapses what the tag sweep leaves.
    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();
}
