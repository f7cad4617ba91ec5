using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// The base question's answer: the slug an import
/// will stamp, and the choice that produced it. Choice is carried beside the
/// slug because an empty slug can come from more than one choice.
/// </summary>
public readonly record struct ReviewBaseAnswer(ReviewBaseChoice Choice, string? Slug = null)
{
    /// <summary>The universal choice; stamps the empty slug.</summary>
    public static ReviewBaseAnswer NotSpecific { get; } = new(ReviewBaseChoice.NotSpecific);

    /// <summary>The choice of the detected-bases control.</summary>
    public static ReviewBaseAnswer DetectedBases { get; } = new(ReviewBaseChoice.DetectedBases);

    /// <summary>
    /// No answer given; the answer for a Base whose slug is universal or
    /// cannot be settled from the candidates.
    /// </summary>
    public static ReviewBaseAnswer Unanswered { get; } = new(ReviewBaseChoice.Unanswered);

    /// <summary>
    /// The detector's distinct concrete candidates, verdict order kept. The
    /// universal tag is not a candidate.
    /// </summary>
    public static IReadOnlyList<string> Candidates(DetectionResult? verdict) =>
        verdict is null
            ? []
            : verdict.TargetBaseCandidates
                .Where(s => !string.IsNullOrEmpty(s) && !TargetBases.IsUniversal(s))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Whether the detected-bases control is shown: never for a Base, and
    /// only when there is more than one candidate.
    /// </summary>
    public static bool OffersDetectedBases(DetectionResult? verdict, AssetCategory? category) =>
        category != AssetCategory.Base && Candidates(verdict).Count > 1;

    /// <summary>A fresh verdict is authoritative.</summary>
    public static ReviewBaseAnswer ForReview(DetectionResult verdict, AssetCategory? category)
    {
        ArgumentNullException.ThrowIfNull(verdict);
        // The fresh verdict's own slug is read through the stored-answer rules, so both paths give
        // the same answer.
        return ForStored(verdict.TargetBase, verdict, category);
    }

    /// <summary>
    /// Reads a stored answer against the verdict's candidates. An explicit
    /// slug the candidates do not explain shows as Base rather than being
    /// relabelled as the detected control's choice.
    /// </summary>
    public static ReviewBaseAnswer ForStored(string? storedSlug, DetectionResult? verdict, AssetCategory? category)
    {
        var forBase = category == AssetCategory.Base;
        // A universal slug on a Base means nothing is settled, so it shows as Unanswered rather
        // than NotSpecific.
        if (TargetBases.IsUniversal(storedSlug))
            return forBase ? Unanswered : NotSpecific;
        var offers = OffersDetectedBases(verdict, category);
        // An explicit slug maps to the detected control only when that control is offered and the
        // verdict's project-derived base matches it; otherwise it stays an explicit Base answer.
        if (!string.IsNullOrEmpty(storedSlug))
            return offers && verdict is { TargetBaseFromProject: true } &&
                   string.Equals(storedSlug, verdict.TargetBase, StringComparison.OrdinalIgnoreCase)
                ? DetectedBases
                : new ReviewBaseAnswer(ReviewBaseChoice.Base, storedSlug);
        // With no stored slug, the answer follows from the number of candidates: a single
        // candidate is adopted as the Base.
        var candidates = Candidates(verdict);
        return candidates.Count switch
        {
            0 => forBase ? Unanswered : NotSpecific,
            1 => new ReviewBaseAnswer(ReviewBaseChoice.Base, candidates[0]),
            // Several candidates but no detected control to show them: an
            // unanswered Base, not the empty answer NotSpecific promises.
            _ => offers ? DetectedBases : Unanswered
        };
    }
}
