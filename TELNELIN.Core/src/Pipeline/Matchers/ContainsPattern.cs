using System.Text.RegularExpressions;

namespace TELNELIN.Core.Pipeline.Matchers;

/// <summary>
/// Regex patterns used to detect ear-related words, earrings, add-on markers and hex colour codes
/// in names (English and Japanese).
/// </summary>
public static partial class ContainsPattern
{
    /// <summary>
    /// The lookarounds reject only ASCII letters, so "ear" inside "bear" or "earring" fails, but a
    /// digit or underscore next to it still matches; "mimi" and the others match anywhere.
    /// </summary>
    [GeneratedRegex("(?<![a-z])ears?(?![a-z])|mimi|kemono|usamimi|nekomimi|耳|ミミ|うさみみ|ねこみみ|けもみみ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex Ears();

    [GeneratedRegex("earring|piercing|イヤリング|ピアス", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex Earrings();

    /// <summary>
    /// Accepts 6 or 8 hex digits, with or without "#": "#FF8800" and "ff880080" match, "#FFF" does
    /// not.
    /// </summary>
    [GeneratedRegex("^#?[0-9a-fA-F]{6}([0-9a-fA-F]{2})?$")]
    public static partial Regex LColor();

    [GeneratedRegex(@"add[\s_\-]?on|アドオン|nsfw|r-?18|オプション|追加|option|dlc|差分|patch", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex Addon();
}
