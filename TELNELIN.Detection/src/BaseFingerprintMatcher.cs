/*
 * Ranks candidate avatar bases for an item by combining two kinds of evidence: distinctive bone
 * and blend-shape names found in a parsed FBX, and base aliases found in the item's own name
 * strings, its product names and its shop page titles. Match walks every base in the database and
 * counts skeleton hits by name family, so numbered or terminator copies of one bone count once. It
 * searches each string group with boundary-aware alias matching that tells a plain mention apart
 * from a "for X" or "X用" target, and that refuses colour words such as "mint" used as part of a
 * colour name. The two scores are merged with a noisy-OR capped at 0.98.
 */
using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>
/// One ranked candidate; Score lies in (0, 0.98]. MatchedBones and MatchedBlendShapes are raw hit
/// counts, while scoring and RareBoneHits use family-collapsed counts, so the two can differ.
/// </summary>
public sealed class BaseMatch
{
    public required string Slug { get; init; }
    public required string DisplayName { get; init; }
    public required double Score { get; init; }
    public int MatchedBones { get; init; }
    public int MatchedBlendShapes { get; init; }

    public bool HasNameMarker { get; init; }

    public bool HasVariantMarker { get; init; }

    public bool HasProductNameMarker { get; init; }

    public int RareBoneHits { get; init; }

    public bool HasFamilyMarker { get; init; }
}

/// <summary>
/// Base attribution: which avatar body does this skeleton belong to, given the item's name strings
/// and bone set.
/// </summary>
public sealed partial class BaseFingerprintMatcher
{
    /// <summary>
    /// Falls back to BaseFingerprintDatabase.Default when the constructor receives null.
    /// </summary>
    private readonly BaseFingerprintDatabase _db;

    public BaseFingerprintMatcher(BaseFingerprintDatabase? database = null)
        => _db = database ?? BaseFingerprintDatabase.Default;

    /// <summary>
    /// Every base whose fingerprint fits, best first.
    /// </summary>
    /// <param name="observed">Parsed FBX, or null when only name strings are available.</param>
    /// <param name="nameStrings">Mesh, material, texture and action names.</param>
    /// <param name="productNames">Product names of the listing.</param>
    /// <param name="pageTitles">Shop page titles.</param>
    public IReadOnlyList<BaseMatch> Match(
        FbxNames? observed,
        IReadOnlyCollection<string> nameStrings,
        IReadOnlyCollection<string>? productNames = null,
        IReadOnlyCollection<string>? pageTitles = null)
    {
        // Only nameStrings is required; missing product names or page titles are treated as empty,
        // so their markers simply stay false.
        ArgumentNullException.ThrowIfNull(nameStrings);
        productNames ??= [];
        pageTitles ??= [];

        var matches = new List<BaseMatch>();
        foreach (var b in _db.Bases)
        {
            // Without an FBX both lists are empty, the skeleton score is 0, and only name markers
            // can make a base qualify.
            var bones = observed is null ? [] : _db.DistinctiveBones(b.Slug).Where(observed.Nodes.Contains).ToList();
            var shapes = observed is null ? [] : _db.DistinctiveBlendShapes(b.Slug).Where(observed.BlendShapes.Contains).ToList();

            // The item's own strings run with the colour guard on and camelCase boundaries off.
            // Product names switch the guard off and allow camelCase boundaries, and page titles
            // use both.
            var own = Either(
                FindNameMarker(b.Aliases, nameStrings, productName: false, guardColours: true),
                FindMarkedFor(b.MarkerAliases, nameStrings));
            var product = Either(
                FindNameMarker(b.Aliases, productNames, productName: true, guardColours: false),
                FindMarkedFor(b.MarkerAliases, productNames));
            var page = Either(
                FindNameMarker(b.Aliases, pageTitles, productName: true, guardColours: true),
                FindMarkedFor(b.MarkerAliases, pageTitles));
            // Item1 is a plain alias hit and Item2 a "for"/"用" hit, taken from product names or
            // page titles.
            var markup = (product.Exact || page.Exact, product.Compound || page.Compound);
            var noted = own.Exact || markup.Item1;
            var var = own.Compound || markup.Item2;
            // The family marker only looks at product names and page titles, never at the item's
            // own name strings, and only needs a plain hit.
            var family = _db.FamilyOf(b.Slug) is { } fg && (
                FindNameMarker(fg.Aliases, productNames, productName: true, guardColours: false).Exact
                || FindNameMarker(fg.Aliases, pageTitles, productName: true, guardColours: true).Exact);
            // Example: 4 bone families plus 1 blend-shape family give 5 hits, so the skeleton
            // score is 0.85. A plain marker gives 0.45, and the result is 1 − 0.15 × 0.55 =
            // 0.9175. A "for"/"用" hit alone, with no skeleton, gives 0.60.
            var score = Combine(SkeletonScore(Families(bones) + Families(shapes)), NameScore(noted || family, var));

            // The score is 0 only when there are no skeleton hits and no marker of any kind, so
            // such bases are left out of the result.
            if (score <= 0) { continue; }

            matches.Add(new BaseMatch
            {
                Slug = b.Slug,
                DisplayName = b.DisplayName,
                Score = score,
                MatchedBones = bones.Count,
                MatchedBlendShapes = shapes.Count,
                HasNameMarker = noted,
                HasVariantMarker = var,
                HasProductNameMarker = markup.Item1,
                RareBoneHits = observed is null ? 0 : Families([.. _db.RareBones(b, observed)]),
                HasFamilyMarker = family,
            });
        }

        // OrderByDescending is a stable sort, so bases with equal scores keep their database
        // order.
        return [.. matches.OrderByDescending(m => m.Score)];
    }

    /// <summary>
    /// Zero or one hit is returned as is. Otherwise names collapse by Family, e.g. "Hair_1" and
    /// "Hair_2.end" both become "hair" and count as one.
    /// </summary>
    private static int Families(List<string> hits)
        => hits.Count > 1 ? hits.Select(Family).Distinct(StringComparer.Ordinal).Count() : hits.Count;

    /// <summary>
    /// Lowercases the name, splits it on . _ - and space, and strips trailing digits from each
    /// token, dropping tokens that end up empty. "Tail_03.end" gives tail, end; the trailing "end"
    /// is dropped, so the result is "tail".
    /// </summary>
    internal static string Family(string name)
    {
        var parts = name.ToLowerInvariant()
            .Split(FamilySeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.TrimEnd(FamilyDigits))
            .Where(t => t.Length > 0)
            .ToList();
        // The Count > 1 test keeps a name that is only "End" as "end" instead of emptying it.
        if (parts.Count > 1 && parts[^1] == "end")
        {
            // Bone-hierarchy terminators are not part of the family name.
            parts.RemoveAt(parts.Count - 1);
        }
        return string.Join('_', parts);
    }

    /// <summary>
    /// Thresholds apply to distinct family counts, not raw hits.
    /// </summary>
    private static double SkeletonScore(int hits) => hits switch
    {
        >= 10 => 0.95,
        >= 5 => 0.85,
        >= 3 => 0.65,
        >= 1 => 0.35,
        _ => 0,
    };

    /// <summary>
    /// A "for"/"用" hit outranks a plain mention; the two are not added together.
    /// </summary>
    private static double NameScore(bool marker, bool variantMarker)
        => variantMarker ? 0.60 : marker ? 0.45 : 0;

    /// <summary>
    /// Noisy-OR: each score removes part of the remaining doubt. The largest inputs, 0.95 and 0.60,
    /// give 1 − 0.05 × 0.40 = 0.98, which is exactly the cap.
    /// </summary>
    private static double Combine(double skeleton, double name)
        => Math.Min(0.98, 1 - (1 - skeleton) * (1 - name));

    /// <summary>
    /// Element-wise OR of two (Exact, Compound) results.
    /// </summary>
    private static (bool Exact, bool Compound) Either((bool, bool) a, (bool, bool) b)
        => (a.Item1 || b.Item1, a.Item2 || b.Item2);

    /// <summary>
    /// A marker alias standing on its own word boundaries. Followed by “用” or preceded by “for ” it is
    /// a full match; followed by “対応”, “専用”, “向け”, or heading a list that ends in one, it only marks.
    /// </summary>
    private static (bool Exact, bool Compound) FindMarkedFor(IReadOnlyList<string> aliases, IReadOnlyCollection<string> strings)
    {
        bool marked = false;
        foreach (var alias in aliases)
        {
            // Word-boundary test for this alias. Katakana aliases must not touch other katakana,
            // and ASCII aliases must not touch ASCII letters or digits. Mixed or kanji aliases get
            // no boundary check at all.
            Func<char, bool> contiguous = alias.All(IsKatakana) ? IsKatakana : alias.All(char.IsAscii) ? char.IsAsciiLetterOrDigit : static _ => false;
            foreach (var value in strings)
            {
                // Restarting at at + 1 checks every occurrence, overlapping ones included, so one
                // badly bounded hit does not hide a later good one.
                for (int at = value.IndexOf(alias, StringComparison.OrdinalIgnoreCase); at >= 0; at = value.IndexOf(alias, at + 1, StringComparison.OrdinalIgnoreCase))
                {
                    int after = at + alias.Length;
                    if ((at > 0 && contiguous(value[at - 1])) || (after < value.Length && contiguous(value[after])))
                    {
                        continue;
                    }

                    var rest = value.AsSpan(after);
                    // A "用" suffix or a "for " prefix ends the whole search at once with (true,
                    // true).
                    if (rest.StartsWith("用", StringComparison.Ordinal)
                        || (at >= 4 && value.AsSpan(at - 4, 4).Equals("for ", StringComparison.OrdinalIgnoreCase)))
                    {
                        return (true, true);
                    }

                    // The list rule applies only when the alias starts the value or follows an
                    // opener or separator. Example: in "【Foo・Bar対応】" the alias Foo is followed by
                    // "・Bar対応", which the tail pattern accepts.
                    bool listed = at == 0 || ListOpeners.Contains(value[at - 1]);
                    marked |= rest.StartsWith("対応", StringComparison.Ordinal)
                        || rest.StartsWith("専用", StringComparison.Ordinal)
                        || rest.StartsWith("向け", StringComparison.Ordinal)
                        || (listed && MarkedListTail().IsMatch(value[after..]));
                }
            }
        }
        // This path never sets Compound; only the early return does.
        return (marked, false);
    }

    /// <summary>
    /// Anchored at the alias end. It takes one or more separator-plus-item groups, each item 1–16
    /// characters without brackets, separators or spaces (matched lazily), then a suffix. A "用"
    /// reached through the list counts only as a mark here.
    /// </summary>
    [GeneratedRegex(@"^(?:\s*[＆&・/／、,]\s*[^【】\[\]［］()（）「」『』＆&・/／、,\s]{1,16}?)+\s*(?:用|対応|専用|向け)", RegexOptions.CultureInvariant)]
    private static partial Regex MarkedListTail();

    private static (bool Exact, bool Compound) FindNameMarker(IReadOnlyList<string> aliases, IReadOnlyCollection<string> strings, bool productName, bool guardColours)
    {
        bool found = false;
        foreach (var alias in aliases)
        {
            bool ascii = alias.All(char.IsAscii);
            foreach (var value in strings)
            {
                // ASCII aliases match ignoring case, and katakana aliases match ordinally, both
                // with boundary and colour checks. Any other alias is a plain ordinal substring
                // search with neither check.
                int at = ascii
                    ? BoundedIndex(value, alias, StringComparison.OrdinalIgnoreCase, char.IsAsciiLetterOrDigit, productName, guardColours)
                    : alias.All(IsKatakana)
                        ? BoundedIndex(value, alias, StringComparison.Ordinal, IsKatakana, productName, guardColours)
                        : value.IndexOf(alias, StringComparison.Ordinal);
                if (at >= 0)
                {
                    found = true;
                    int after = at + alias.Length;
                    // Only the first accepted occurrence in each value is tested for "用" or "for
                    // ". Any accepted hit still sets found, so a plain mention yields Exact.
                    if ((after < value.Length && value[after] == '用')
                        || (at >= 4 && value.AsSpan(at - 4, 4).Equals("for ", StringComparison.OrdinalIgnoreCase)))
                    {
                        return (true, true);
                    }
                }
            }
        }
        return (found, false);
    }

    /// <summary>
    /// Returns the first occurrence of alias that has clean boundaries and, when guardColours is
    /// set, is not part of a colour name. Otherwise it returns −1.
    /// </summary>
    private static int BoundedIndex(string haystack, string alias, StringComparison comparison, Func<char, bool> isWordChar, bool productName, bool guardColours)
    {
        int start = 0;
        while (start <= haystack.Length - alias.Length)
        {
            int at = haystack.IndexOf(alias, start, comparison);
            if (at < 0)
            {
                return -1;
            }

            bool startsClean = at == 0 || !isWordChar(haystack[at - 1]);
            int end = at + alias.Length;
            // With productName, a lower-to-upper case change also ends a word, so "Foo" in
            // "FooBar" is accepted. The start side has no such allowance.
            bool endsClean = end >= haystack.Length
                || !isWordChar(haystack[end])
                || (productName && char.IsAsciiLetterLower(haystack[end - 1]) && char.IsAsciiLetterUpper(haystack[end]));
            // The productName flag is passed on as IsColourCompound's pageTitle flag, which turns
            // on the neutral-word exception there.
            if (startsClean && endsClean && (!guardColours || !IsColourCompound(haystack, at, alias.Length, productName)))
            {
                return at;
            }

            start = at + 1;
        }
        return -1;
    }

    // A colour-like alias ("mint", "ミント") that is part of a colour name rather than a base name.
    private static bool IsColourCompound(string haystack, int index, int length, bool pageTitle)
    {
        // The katakana branch counts the alias as colour when it is followed by "色", or joined by
        // × or ✕ to a hue on either side. Example: "ミント×ピンク" is a colour name. The bounds checks
        // make sure a character exists beyond the join mark.
        string word = haystack.Substring(index, length);
        if (KatakanaColourAliases.Contains(word))
        {
            int end = index + length;
            return (end < haystack.Length && haystack[end] == '色')
                || (end + 1 < haystack.Length && IsColourJoin(haystack[end]) && StartsWithHue(haystack, end + 1))
                || (index >= 2 && IsColourJoin(haystack[index - 1]) && EndsWithHue(haystack, index - 1));
        }

        if (!ColourAliases.Contains(word))
        {
            return false;
        }

        // At most one space, hyphen or underscore is skipped on each side. Only a space sets
        // spaced.
        int after = index + length;
        bool spaced = after < haystack.Length && haystack[after] == ' ';
        if (after < haystack.Length && IsWordSeparator(haystack[after]))
        {
            after++;
        }

        int before = index;
        if (before > 0 && IsWordSeparator(haystack[before - 1]))
        {
            before--;
        }

        string next = FirstWord(haystack, after);
        // Example: "Mint Green" is colour because "Green" is a hue. In a page title, "Mint White"
        // is not read as colour through the following word, but "Mint-White" still is. The word
        // before is checked too, so "pale mint" is colour.
        return (IsHue(next) && !(pageTitle && spaced && NeutralWords.Contains(next)))
            || IsHue(LastWord(haystack, before));
    }

    /// <summary>
    /// Reads ASCII letters forward and stops at a lower-to-upper change, so "GreenHair" gives
    /// "Green". It is empty when start is at the end or at a non-letter.
    /// </summary>
    private static string FirstWord(string s, int start)
    {
        int end = start;
        for (; end < s.Length && char.IsAsciiLetter(s[end]); end++)
        {
            if (end > start && char.IsAsciiLetterLower(s[end - 1]) && char.IsAsciiLetterUpper(s[end]))
            {
                break;
            }
        }
        return s[start..end];
    }

    /// <summary>
    /// Mirror of FirstWord reading backward, e.g. "HairPale" gives "Pale".
    /// </summary>
    private static string LastWord(string s, int end)
    {
        int start = end;
        for (; start > 0 && char.IsAsciiLetter(s[start - 1]); start--)
        {
            if (start < end && char.IsAsciiLetterUpper(s[start]) && char.IsAsciiLetterLower(s[start - 1]))
            {
                break;
            }
        }
        return s[start..end];
    }

    private static bool IsWordSeparator(char c) => c is ' ' or '-' or '_';

    private static bool IsColourJoin(char c) => c is '×' or '✕';

    /// <summary>
    /// Either one colour kanji, or a katakana run that is exactly one listed hue word; a longer run
    /// such as "ピンクゴールド" is not accepted.
    /// </summary>
    private static bool StartsWithHue(string s, int start)
    {
        if (ColourKanji.Contains(s[start]))
        {
            return true;
        }

        int end = start;
        while (end < s.Length && IsKatakana(s[end]))
        {
            end++;
        }
        return KatakanaHueWords.Contains(s[start..end]);
    }

    /// <summary>
    /// Callers pass end ≥ 1 because of the index ≥ 2 check, so s[end - 1] is always in range.
    /// </summary>
    private static bool EndsWithHue(string s, int end)
    {
        if (ColourKanji.Contains(s[end - 1]))
        {
            return true;
        }

        int start = end;
        while (start > 0 && IsKatakana(s[start - 1]))
        {
            start--;
        }
        return KatakanaHueWords.Contains(s[start..end]);
    }

    private static bool IsHue(string word) => HueWords.Contains(word) || ColourAliases.Contains(word);

    /// <summary>
    /// Full-width U+30A1–U+30FA, the prolonged sound mark U+30FC, and half-width U+FF66–U+FF9F. The
    /// middle dot U+30FB is left out, so "・" acts as a boundary and list separator.
    /// </summary>
    private static bool IsKatakana(char c)
        => c is (>= '\u30A1' and <= '\u30FA') or '\u30FC' or (>= '\uFF66' and <= '\uFF9F');

    private static readonly char[] FamilySeparators = ['.', '_', '-', ' '];

    private static readonly char[] FamilyDigits = ['0', '1', '2', '3', '4', '5', '6', '7', '8', '9'];

    /// <summary>
    /// Includes ASCII space and ideographic space U+3000, so a list item may follow plain spacing.
    /// </summary>
    private static readonly HashSet<char> ListOpeners =
        ['【', '[', '［', '(', '（', '「', '『', '＆', '&', '・', '/', '／', '、', ',', ' ', '\u3000'];

    /// <summary>
    /// Consulted only for page-title hits followed by a space.
    /// </summary>
    private static readonly HashSet<string> NeutralWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "white", "black",
    };

    private static readonly HashSet<char> ColourKanji =
        ['白', '黒', '赤', '青', '緑', '黄', '紫', '茶', '灰', '桃', '金', '銀', '紺', '水'];

    private static readonly HashSet<string> KatakanaHueWords = new(StringComparer.Ordinal)
    {
        "ホワイト", "ブラック", "ピンク", "ブルー", "グリーン", "グレー", "グレイ", "パープル", "イエロー", "レッド",
        "オレンジ", "ブラウン", "ベージュ", "シルバー", "ゴールド", "ネイビー", "ラベンダー", "クリーム", "チョコ", "チョコレート",
    };

    /// <summary>
    /// Paired with KatakanaColourAliases; only aliases listed in one of the two sets get the colour
    /// guard.
    /// </summary>
    private static readonly HashSet<string> ColourAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        "mint", "lime", "ash", "platinum",
    };

    private static readonly HashSet<string> KatakanaColourAliases = new(StringComparer.Ordinal)
    {
        "ミント", "ライム", "アッシュ", "プラチナ",
    };

    /// <summary>
    /// Also includes modifiers such as "pale" and "pastel", so "pastel mint" reads as a colour
    /// name.
    /// </summary>
    private static readonly HashSet<string> HueWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "green", "blue", "gray", "grey", "white", "black", "pink", "red", "yellow", "purple",
        "violet", "orange", "brown", "beige", "silver", "gold", "blonde", "blond", "cream", "ivory",
        "navy", "cyan", "teal", "aqua", "lavender", "cocoa", "chocolate", "choco", "pale", "pastel",
    };
}
