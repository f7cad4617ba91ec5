using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Shell-chrome reasons. The small buttons living OUTSIDE the pages: the update checker, the
/// support forms, the newest-to-oldest post arrows and the current plan's purchase button.
/// </summary>
public static class ShellWhyNot
{
    /// <summary>
    /// The constants are resource key names; the wording lives in the localized resources under
    /// these exact strings.
    /// </summary>
    public const string EmailNeededKey = "DisabledReason_ContactEmailNeeded";
    public const string EmailIncompleteKey = "DisabledReason_ContactEmailIncomplete";
    public const string EmailSpaceKey = "DisabledReason_ContactEmailSpace";
    public const string EmailTooLongKey = "DisabledReason_ContactEmailTooLong";
    public const string UpdateCheckingKey = "DisabledReason_UpdateChecking";
    public const string UpdateDownloadingKey = "DisabledReason_UpdateDownloading";
    public const string UpdateSwitchingKey = "DisabledReason_UpdateSwitching";
    public const string UpdateRestartingKey = "DisabledReason_UpdateRestarting";
    public const string NewsLoadingKey = "DisabledReason_NewsLoading";
    public const string NewsNoPostsKey = "DisabledReason_NewsNoPosts";
    public const string NewsNewestKey = "DisabledReason_NewsNewest";
    public const string NewsOldestKey = "DisabledReason_NewsOldest";
    public const string CurrentPlanKey = "DisabledReason_PurchaseCurrentPlan";

    /// <summary>The Discord/email forms' Send button. <see cref="ProblemContactRules.IsValidEmail"/>
    /// is the same test the service puts on the submit, so the wording names exactly the step Send
    /// is still waiting on.</summary>
    public static ReasonKey? ContactSend(string email)
    {
        // A valid address needs no reason. The checks below only pick which wording fits an
        // address that already failed.
        if (ProblemContactRules.IsValidEmail(email)) return null;
        // A null email is treated like an empty one, so a null never throws here.
        var trimmed = email?.Trim() ?? string.Empty;
        if (trimmed.Length == 0) return new ReasonKey(EmailNeededKey);
        // Any whitespace inside the trimmed text is reported before length, so a long address with
        // a space gets the space wording.
        if (trimmed.Any(char.IsWhiteSpace)) return new ReasonKey(EmailSpaceKey);
        // MaxEmailLength is the length past which the too-long wording is chosen; anything shorter that still
        // failed is called incomplete.
        return trimmed.Length > ProblemContactRules.MaxEmailLength ? new ReasonKey(EmailTooLongKey) : new ReasonKey(EmailIncompleteKey);
    }

    /// <summary>
    /// Restarting is also the fallback arm in Update, so any value outside these four gets the
    /// restarting wording.
    /// </summary>
    public enum UpdateWork { Checking, Downloading, Switching, Restarting }

    /// <summary>The shell's update button, while an update step is under way.</summary>
    public static ReasonKey? Update(UpdateWork? working) => working switch
    {
        null => null,
        UpdateWork.Checking => new(UpdateCheckingKey),
        UpdateWork.Downloading => new(UpdateDownloadingKey),
        UpdateWork.Switching => new(UpdateSwitchingKey),
        _ => new(UpdateRestartingKey),
    };

    /// <summary>The newer-post arrow: still loading, the list came up empty, or already on the
    /// newest post.</summary>
    public static ReasonKey? NewerPost(bool loading, int count, int current) =>
        Posts(loading, count) ?? (current <= 0 ? new(NewsNewestKey) : null);

    /// <summary>
    /// Index 0 is the newest post and count - 1 the oldest. Loading or an empty list outranks the
    /// position check. With count 5, current 4 gives the oldest reason.
    /// </summary>
    public static ReasonKey? OlderPost(bool loading, int count, int current) =>
        Posts(loading, count) ?? (current >= count - 1 ? new(NewsOldestKey) : null);

    public static ReasonKey CurrentPlan() => new(CurrentPlanKey);

    /// <summary>
    /// Shared by both arrows so loading always outranks an empty list, and both arrows give the
    /// same reason.
    /// </summary>
    private static ReasonKey? Posts(bool loading, int count)
    {
        if (loading) return new(NewsLoadingKey);
        return count == 0 ? new(NewsNoPostsKey) : null;
    }
}
