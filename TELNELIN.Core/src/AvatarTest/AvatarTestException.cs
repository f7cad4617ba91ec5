namespace TELNELIN.Core.AvatarTest;

using TELNELIN.Core.Bridge;

public sealed class AvatarTestException : Exception
{
    /// <summary>
    /// Defaults to an empty list, so callers can enumerate it without a null check whichever
    /// constructor ran.
    /// </summary>
    public IReadOnlyList<BridgeDismissedDialog> DismissedDialogs { get; } = [];

    public AvatarTestException(AvatarTestError error, string message, Exception? inner = null)
        : base(message, inner)
        => Error = error;

    /// <summary>
    /// Carries a structured build refusal plus the modal dialogs Unity raised while the assembly was driven to a
    /// decided state.
    /// </summary>
    public AvatarTestException(AvatarTestError error, string message, BuildRefusal refusal, IReadOnlyList<BridgeDismissedDialog> dismissedDialogs, BridgeNdmfReportSummary ndmfReport)
        : base(message)
    {
        Error = error;
        Refusal = refusal;
        // A null list from the caller is replaced by an empty one, keeping DismissedDialogs
        // non-null.
        DismissedDialogs = dismissedDialogs ?? [];
        NdmfReport = ndmfReport;
    }

    /// <summary>
    /// A bridge failure that carries a build refusal and the dialogs Unity dismissed on the way, with
    /// the failure kept as the inner exception.
    /// </summary>
    public AvatarTestException(AvatarTestError error, string message, Exception? inner, IReadOnlyList<BridgeDismissedDialog>? dismissedDialogs, BuildRefusal? refusal)
        : base(message, inner)
    {
        Error = error;
        Refusal = refusal;
        DismissedDialogs = dismissedDialogs ?? [];
    }

    public AvatarTestError Error { get; }

    /// <summary>
    /// Set only by the refusal constructor; null for errors raised through the message-and-inner
    /// constructor, as are NdmfReport and the dialogs.
    /// </summary>
    public BuildRefusal? Refusal { get; }

    public BridgeNdmfReportSummary? NdmfReport { get; }

    /// <summary>
    /// Stable reason token on the refused run: not-subject (no editable assembly root) or enter-score (score before entry),
    /// or null.
    /// </summary>
    public string? StartReason { get; init; }

    /// <summary>
    /// Entry phase named by ENTER_WAIT_TIMEOUT or abandonment: before-play, before-build, build-wait, or unknown.
    /// </summary>
    public string? StartPhase { get; init; }

    /// <summary>
    /// Native playModeStateChanged delay in milliseconds, or null.
    /// </summary>
    public int? PlayEnteredMs { get; init; }

    /// <summary>
    /// Native buildStartedAt measured from playModeStateChanged, or null.
    /// </summary>
    public int? PlayBuildStartedMs { get; init; }
}
