using TELNELIN.Core.Import;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Reasons the LIBRARY intake and assign buttons can't be pressed right now, as translation keys the page renders
/// on the button's WhyNot row, so the button explains itself rather than doing nothing.
/// <para>Kept apart from <see cref="LibraryViewModel"/> so the rules are testable without WinUI.</para>
/// </summary>
public static class LibraryWhyNot
{
    /// <summary>A row whose extraction is still running.</summary>
    public const string ExtractingKey = "DisabledReason_IntakeExtracting";

    /// <summary>A row whose analysis is still running.</summary>
    public const string AnalyzingKey = "DisabledReason_IntakeAnalyzing";

    /// <summary>A row whose promotion is still running.</summary>
    public const string PromotingKey = "DisabledReason_IntakePromoting";

    /// <summary>CREATE REQUEST with no copied link in the clipboard.</summary>
    public const string NoCopiedLinkKey = "DisabledReason_IntakeNoCopiedLink";

    /// <summary>Assign with "who is it?" still unanswered: say WHAT is missing rather than staying silently dead.</summary>
    public const string KindNeededKey = "DisabledReason_AssignKindNeeded";

    /// <summary>An assignment onto a new base with a blank name.</summary>
    public const string NewBaseNameNeededKey = "DisabledReason_AssignNewBaseNameNeeded";

    /// <summary>
    /// The avatar-side BODY step unanswered.
    /// </summary>
    public const string BodyAvatarNeededKey = "DisabledReason_AssignBodyAvatarNeeded";

    /// <summary>
    /// The row's one action button's reason, derived from the row's current activity.
    /// </summary>
    public static ReasonKey? RowAction(ImportActivity activity) => activity switch
    {
        ImportActivity.None => null,
        ImportActivity.Extracting
            => new ReasonKey(ExtractingKey),
        ImportActivity.Analyzing
            => new ReasonKey(AnalyzingKey),
        _ => new ReasonKey(PromotingKey)
    };

    /// <summary>
    /// The LIBRARY's Request button: no copied link on the clipboard.
    /// </summary>
    public static ReasonKey? CopiedLink(bool linkOnClipboard)
        => linkOnClipboard ? null : new ReasonKey(NoCopiedLinkKey);

    /// <summary>
    /// The assign dialog's commit button: the unanswered kind first, then the unanswered BODY step, then a blank
    /// new-base name. Null = ready to commit.
    /// </summary>
    public static ReasonKey? Assign(bool kindAsked, bool kindChosen, bool newBaseSelected, string newBaseName, bool avatarAnswered = true)
    {
        // Order sets priority: the kind question first, then the BODY step, then the new-base
        // name.
        if (kindAsked && !kindChosen)
        {
            return new ReasonKey(KindNeededKey);
        }

        // avatarAnswered defaults to true, so callers without a BODY step never see this reason.
        if (!avatarAnswered)
        {
            return new ReasonKey(BodyAvatarNeededKey);
        }

        // A whitespace-only name counts as blank.
        return newBaseSelected && string.IsNullOrWhiteSpace(newBaseName) ? new ReasonKey(NewBaseNameNeededKey) : null;
    }
}
