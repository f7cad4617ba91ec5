using System.Text;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// Result of correlating a downloaded archive to a remembered store page.
/// </summary>
/// <param name="Confidence">How the match was obtained.</param>
/// <param name="Match">Best match, or <c>null</c> when <paramref name="Confidence"/> is
/// <see cref="MetadataConfidence.None"/> or <see cref="MetadataConfidence.Ambiguous"/>.</param>
/// <param name="Candidates">All pages inside the time window, best first. Lets the UI offer a
/// pick-list when more than one product opened shortly before the download.</param>
public sealed record CorrelationResult(
    MetadataConfidence Confidence,
    StorePageMetadata? Match,
    IReadOnlyList<StorePageMetadata> Candidates)
{
    /// <summary>Nothing was opened recently enough; remote lookup is the only option.</summary>
    public static CorrelationResult None { get; } =
        new(MetadataConfidence.None, Match: null, Candidates: Array.Empty<StorePageMetadata>());
}

/// <summary>
/// Matches a finished download to the store page that most plausibly produced it, using only
/// local information: recency plus a fuzzy title/ProductId comparison.
/// </summary>
public sealed class DownloadCorrelator : IDownloadCorrelator
{
    /// <summary>
    /// How far back a page opened can plausibly lead to a download. Store pages sit open for a
    /// while before someone decides to buy, and cart checkouts can take several minutes, so
    /// this is deliberately generous. A download older than this is unrelated by definition.
    /// </summary>
    public static readonly TimeSpan CorrelationWindow = TimeSpan.FromMinutes(15);

    /// <summary>
    /// A winning candidate must reach this score to be reported as
    /// <see cref="MetadataConfidence.Heuristic"/> rather than <see cref="MetadataConfidence.Ambiguous"/>.
    ///
    /// The score is <c>0.35 * recency + 0.65 * titles</c>, plus <c>0.5</c> when the file name
    /// carries the product's ID.
    /// </summary>
    private const double MinConfidentScore = 0.35;

    /// <summary>
    /// A winner must beat the runner-up by at least this much; otherwise two pages viewed back
    /// to back would be picked between almost at random.
    /// </summary>
    private const double MinLead = 0.15;

    /// <inheritdoc />
    public CorrelationResult Correlate(
        string fileName,
        DateTimeOffset completedAt,
        IReadOnlyList<StorePageMetadata> recentPages)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        ArgumentNullException.ThrowIfNull(recentPages);

        // Only pages opened (or viewed) before the download finished are candidates — a page
        // visited afterwards cannot have produced it. The small allowance covers clock skew
        // and clicking straight through to the download from a page that loaded a moment late.
        List<StorePageMetadata> inWindow = recentPages
            .Where(p => p.ViewedAt <= completedAt.Add(TimeSpan.FromSeconds(30))
                     && completedAt - p.ViewedAt <= CorrelationWindow)
            .ToList();

        if (inWindow.Count == 0)
        {
            return CorrelationResult.None;
        }

        // A lone page in the window is taken as the match without scoring.
        if (inWindow.Count == 1)
        {
            // A single candidate bypasses MinConfidentScore and MinLead, so it is reported as
            // Heuristic even when its title shares nothing with the file name.
            return new CorrelationResult(MetadataConfidence.Heuristic, inWindow[0], inWindow);
        }

        // Scores are not bounded by 1: a page viewed 3 minutes before completion (recency 0.8)
        // with 2 of 4 title tokens in the file name scores 0.35*0.8 + 0.65*0.5 = 0.605, and a
        // ProductId hit lifts that to 1.105.
        List<(StorePageMetadata Page, double Score)> scored = inWindow
            .Select(p => (Page: p, Score: Score(fileName, completedAt, p)))
            .OrderByDescending(s => s.Score)
            .ThenByDescending(s => s.Page.ViewedAt) // equal scores: prefer the fresher page
            .ToList();

        List<StorePageMetadata> ordered = scored.Select(s => s.Page).ToList();

        // Both thresholds must hold: a winner scoring 0.6 against a runner-up at 0.5 is below the
        // 0.15 lead and comes back Ambiguous, as does any winner under 0.35 however far ahead. At
        // least two pages are in the window here, so scored[1] always exists.
        bool unambiguous = scored[0].Score >= MinConfidentScore
                        && scored[0].Score - scored[1].Score >= MinLead;

        return unambiguous
            ? new CorrelationResult(MetadataConfidence.Heuristic, ordered[0], ordered)
            : new CorrelationResult(MetadataConfidence.Ambiguous, Match: null, ordered);
    }

    /// <summary>
    /// Scores a candidate page against a download. Higher is better; the components are:
    /// recency (the page was almost certainly opened right before the click), a fuzzy
    /// comparison of the download's file name against the page title, and a strong signal
    /// when the file name carries the product's store ID (Release Manager keeps it).
    /// </summary>
    private static double Score(string fileName, DateTimeOffset completedAt, StorePageMetadata page)
    {
        TimeSpan gap = completedAt - page.ViewedAt;
        if (gap < TimeSpan.Zero)
        {
            gap = TimeSpan.Zero; // within the small clock-skew allowance in Correlate
        }

        // Linear fall-off across the window: a gap of 0 gives 1.0, 7.5 minutes gives 0.5, 15
        // minutes or more gives 0. Negative gaps were clamped above, so recency never exceeds 1.
        double recency = 1.0 - Math.Min(1.0, gap / CorrelationWindow);
        string normalizedFile = Normalize(Path.GetFileNameWithoutExtension(fileName));
        double titleScore = TitleSimilarity(normalizedFile, page.Title);

        double score = 0.35 * recency + 0.65 * titleScore;

        // A literal ProductId in the file name is decisive: asset IDs are globally unique,
        // so this can only be the product it came from. Require a reasonable length so tiny
        // IDs do not match by accident inside unrelated file names.
        if (page.ProductId.Length >= 4 && normalizedFile.Contains(Normalize(page.ProductId), StringComparison.Ordinal))
        {
            score += 0.5;
        }

        return score;
    }

    /// <summary>
    /// Fraction of the title's meaningful tokens that appear in the downloaded file name.
    /// One-sided on purpose: Release Manager archives tend to stop mid-title ("[OPEN] Stick
    /// Yaw Plate - PhysBone" vs "Stick_Yaw_Plate_Release.zip"), so requiring the reverse
    /// would discard many correct matches.
    /// </summary>
    private static double TitleSimilarity(string normalizedFileName, string? title)
    {
        if (string.IsNullOrWhiteSpace(title) || normalizedFileName.Length == 0)
        {
            return 0;
        }

        // The file name has already been normalized into one unbroken run of letters and digits,
        // so only the title is split into tokens.
        List<string> tokens = Tokenize(title!);
        if (tokens.Count == 0)
        {
            return 0;
        }

        // A token counts even when it appears only inside a longer word of the file name, because
        // Contains matches substrings.
        int hits = tokens.Count(t => normalizedFileName.Contains(t, StringComparison.Ordinal));
        return (double)hits / tokens.Count;
    }

    /// <summary>
    /// Splits text into comparison tokens on anything that is not a letter or digit (after
    /// case-folding), dropping the short filler words that say nothing about the title.
    /// </summary>
    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        var current = new System.Text.StringBuilder();

        foreach (Rune r in text.EnumerateRunes())
        {
            if (Rune.IsLetterOrDigit(r))
            {
                current.Append(Rune.ToLowerInvariant(r));
            }
            else if (current.Length > 0)
            {
                tokens.Add(current.ToString());
                current.Clear();
            }
        }

        if (current.Length > 0)
        {
            tokens.Add(current.ToString());
        }

        // Three is the smallest word that meaningfully distinguishes titles ("Hat", "Map",
        // "Dog"), with a carve-out for two-character CJK words which are precise
        // despite their length.
        return tokens
            .Where(t => t.Length >= 3 || (t.Length >= 2 && t.Any(c => c > 0x2E80)))
            .ToList();
    }

    /// <summary>Case-folds and strips everything but letters and digits, for ProductId matching.</summary>
    private static string Normalize(string text)
    {
        // Only letters and digits survive, so "Stick_Yaw-Plate" becomes "stickyawplate"; an input
        // with none of them yields an empty string.
        var builder = new System.Text.StringBuilder(text.Length);
        foreach (Rune r in text.EnumerateRunes())
        {
            if (Rune.IsLetterOrDigit(r))
            {
                builder.Append(Rune.ToLowerInvariant(r));
            }
        }
        return builder.ToString();
    }
}
