using System.Collections.Generic;
using System.Text.RegularExpressions;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// Classifies a Dynamic Bone chain by name. A chain is classified by its own name and then by
/// its lineage, walked from the leaf to the root: a skirt's child bone named `_03` only matches
/// `Skirt` through its parent.
public static partial class ChainClassifier
{
    [GeneratedRegex("hair|kami|bang|ahoge|sideburn|momiage|ponytail|twintail|twin_?tale|髪|ヘア|ハイライト|前髪|後髪|横髪|もみあげ|アホ毛|ポニ|ツインテ|おさげ|osage|kemi", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex HairPattern();

    [GeneratedRegex("skirt|スカート|frill|フリル|hem|裾", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SkirtPattern();

    [GeneratedRegex("tail|tale|shippo|尻尾|しっぽ|シッポ|テール|テイル", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TailPattern();

    // `ear` and `ears` only as a whole token: not preceded or followed by another letter.
    [GeneratedRegex("(?<![a-z])ears?(?![a-z])|mimi|kemono|usamimi|nekomimi|耳|ミミ|うさみみ|ねこみみ|けもみみ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex EarsPattern();

    // Ear accessories carry an `ear` that is not an ear.
    [GeneratedRegex("earring|piercing|イヤリング|ピアス", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex EarAccessoryPattern();

    /// Walks the chain's name and then <paramref name="rootPath"/> leaf-first, and answers as
    /// soon as a segment is not `Other`.
    public static ChainCategory Classify(string rootPath, string name)
    {
        foreach (var segment in SegmentsLeafFirst(rootPath, name))
        {
            var category = ClassifySegment(segment);
            if (category != ChainCategory.Other)
                return category;
        }
        return ChainCategory.Other;
    }

    private static ChainCategory ClassifySegment(string segment)
    {
        if (string.IsNullOrEmpty(segment))
            return ChainCategory.Other;
        // Order decides overlaps: "ponytail" and "twintail" match Hair before Tail is tried, and a
        // skirt "tail" stays Skirt.
        if (HairPattern().IsMatch(segment))
            return ChainCategory.Hair;
        if (SkirtPattern().IsMatch(segment))
            return ChainCategory.Skirt;
        if (TailPattern().IsMatch(segment))
            return ChainCategory.Tail;
        // An earring or piercing is not an ear.
        if (EarAccessoryPattern().IsMatch(segment))
            return ChainCategory.Other;
        // The lookarounds only test a-z, so "ear_L" and "Ear.001" match while "hearts" and "bear"
        // do not.
        return EarsPattern().IsMatch(segment) ? ChainCategory.Ears : ChainCategory.Other;
    }

    /// The chain's own name, then each ancestor's, from the nearest out.
    private static IEnumerable<string> SegmentsLeafFirst(string rootPath, string name)
    {
        // The chain's own name is tried before any path segment, so its category wins over an
        // ancestor's.
        yield return name;
        if (string.IsNullOrEmpty(rootPath))
            yield break;
        // Empty segments from leading or doubled slashes come back as empty strings and classify
        // as Other.
        var segments = rootPath.Split('/');
        for (var i = segments.Length - 1; i >= 0; i--)
            yield return ScenePathSegments.Unescape(ScenePathSegments.BaseName(segments[i]));
    }
}
