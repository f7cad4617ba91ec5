namespace TELNELIN.Core.Import;

/// <summary>
/// Scores a string's CJK plausibility, as a semantic check on candidate
/// decodings of imported text. CJK ideographs, kana, Hangul and CJK
/// punctuation carry positive weights. A stretch of 3+ consecutive
/// U+00C0-U+00FF characters (the double-mojibake fingerprint — real CJK is
/// never that dense) is heavily penalized. Control characters, C1 controls,
/// Greek, math operators and box-drawing characters are penalized to
/// distinguish a wrong transform from legitimate text.
/// </summary>
internal static class CjkPlausibility
{
    /// <summary>
    /// Plausibility of <paramref name="text"/>: higher = more likely genuinely
    /// legit CJK text, lower/negative = likely a wrong decode attempt's garbage.
    /// </summary>
    public static double Score(string text) => Score(text, includeAscii: true);

    /// <summary>
    /// Suspicion that <paramref name="text"/> is damaged MOJIBAKE. Same
    /// scoring as <see cref="Score(string)"/> but WITHOUT the printable-ASCII
    /// characters: those are skipped entirely, so text that is mostly ASCII
    /// is judged only by its remaining characters.
    /// </summary>
    public static double DamageScore(string text) => Score(text, includeAscii: false);

    /// <summary>
    /// Sums per-character weights left to right, so the score grows with length; an empty string
    /// scores 0. Only the Latin-1 run counter carries state between characters.
    /// </summary>
    private static double Score(string text, bool includeAscii)
    {
        double total = 0;
        int latin1Run = 0;
        foreach (char c in text)
        {
            // U+00F7 is left out of the run, so it resets the counter and is scored by CharScore
            // as a Latin-1 symbol (-0.5).
            bool isLatin1Char = c >= 0xC0 && c <= 0xFF && c != 0xF7; // exclude the ÷ sign (Latin-1 maths op)
            if (isLatin1Char)
            {
                // Worked example: "ÃƒÂ" style runs of five letters score 0.1 + 0.1 - 1 - 1 - 1 =
                // -2.8, while a lone "é" adds 0.1.
                latin1Run++;
                // A run of 3+ consecutive U+00C0-U+00FF chars is the
                // double-mojibake fingerprint, real CJK is never that dense.
                // Below that threshold (a single accented char, e.g. the
                // ß/é in a German/French heading) a real Latin-1 word tail
                // still scores a small positive.
                total += latin1Run >= 3 ? -1.0 : 0.1;
                // Run characters skip CharScore, so they get only the run weight and are counted
                // even when ASCII is excluded.
                continue;
            }
            // Any other character, including ASCII, breaks the run, so the penalty needs the
            // characters to be strictly adjacent.
            latin1Run = 0;
            // With ASCII excluded, control characters below space and DEL still reach CharScore
            // and keep their penalties; only ' ' through '~' are skipped.
            if (includeAscii || c is < ' ' or > '~')
            {
                total += CharScore(c);
            }
        }
        return total;
    }

    /// <summary>
    /// Works on UTF-16 code units, so surrogate halves and characters outside the listed ranges
    /// score 0.
    /// </summary>
    private static double CharScore(char c) => c switch
    {
        // Explicit replacement char (U+FFFD) — admitted lossy-decode or damage
        // marker, independent of any per-language threshold.
        '\uFFFD' => -10.0,
        // ASCII control chars and DEL — a decode is almost never correct if
        // the output contains these.
        < ' ' or '\u007F' => -5.0,
        // Printable ASCII — weak positive so markup/code-English stays plausible.
        >= ' ' and <= '~' => 0.02,
        // C1 controls.
        >= '\u0080' and <= '\u009F' => -3.0,
        // Latin-1 symbols and punctuation (U+00A0-U+00BF).
        >= '\u00A0' and <= '\u00BF' => -0.5,
        // Greek.
        >= '\u0370' and <= '\u03FF' => -2.0,
        // Mathematical operators.
        >= '\u2200' and <= '\u22FF' => -2.0,
        // Enclosed alphanumerics (circled numbers etc.).
        >= '\u2460' and <= '\u24FF' => 1.5,
        // Box drawing and block elements.
        >= '\u2500' and <= '\u259F' => -3.0,
        // CJK symbols and punctuation.
        >= '\u3000' and <= '\u303F' => 2.0,
        // Hiragana and katakana — the heaviest positive.
        >= '\u3041' and <= '\u30FF' => 2.5,
        // CJK unified ideographs extension A.
        >= '\u3400' and <= '\u4DBF' => 1.0,
        // CJK ideographs (kanji/hanzi) — the core signal.
        >= '\u4E00' and <= '\u9FFF' => 2.0,
        // Fullwidth punctuation.
        >= '\uFF01' and <= '\uFF0F' or >= '\uFF1A' and <= '\uFF20'
            or >= '\uFF3B' and <= '\uFF40' or >= '\uFF5B' and <= '\uFF60' => 2.0,
        // Fullwidth digits and Latin letters — mild positive.
        >= '\uFF10' and <= '\uFF19' or >= '\uFF21' and <= '\uFF3A' or >= '\uFF41' and <= '\uFF5A' => 0.25,
        // Halfwidth katakana — rare in genuine text, common in wrong decodes.
        >= '\uFF61' and <= '\uFF9F' => -1.0,
        // Hangul syllables.
        >= '\uAC00' and <= '\uD7AF' => 1.0,
        _ => 0.0,
    };
}
