namespace TELNELIN.Core.Customization;

/// <summary>
/// Length-aware gating for the Customize search boxes. Blendshape and material
/// names are often full sentences, so single-character filters (typed letter by
/// letter) would rebuild the synthetic trees on every keystroke and flood the
/// view with near-matches. A query engages the filter once its weight reaches
/// <see cref="MinWeight"/>, with CJK characters counting double — they encode
/// whole words, so two CJK characters weigh as much as four Latin ones.
/// </summary>
public static class CustomizeSearch
{
    public const int MinWeight = 3;

    /// <summary>Query weight: a code unit at or above U+3000 counts 2, anything else 1.</summary>
    public static int Weight(string query)
    {
        // Counts UTF-16 code units, so a surrogate pair counts as two units of weight 2, giving 4.
        var weight = 0;
        foreach (char c in query)
        {
            // Example: "ab" weighs 2 and does not engage; "猫" weighs 2, "猫犬" weighs 4; an empty
            // query weighs 0 and never engages.
            weight += c >= 0x3000 ? 2 : 1;
        }

        return weight;
    }

    /// <summary>Whether the query is long enough to engage the filter (weight ≥ <see cref="MinWeight"/>).</summary>
    public static bool Engages(string query) => Weight(query) >= MinWeight;
}
