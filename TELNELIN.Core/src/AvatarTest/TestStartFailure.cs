namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// The words the bridge gives for a test session that could not start, pinned to the closed sets a
/// report may carry: the reason (no editable assembly root, or a score taken before entry) and, for
/// a wait that ran out or was abandoned, the entry phase it stopped in.
/// </summary>
public static class TestStartFailure
{
    /// <summary>Reasons that pin as themselves.</summary>
    public static IReadOnlySet<string> Reasons { get; } = new HashSet<string>(StringComparer.Ordinal) { "not-subject", "enter-score" };

    /// <summary>Reasons that name an entry phase in their cause.</summary>
    public static IReadOnlySet<string> PhaseReasons { get; } = new HashSet<string>(StringComparer.Ordinal) { "ENTER_WAIT_TIMEOUT", "abandoned" };

    /// <summary>The entry phases a cause may name.</summary>
    public static IReadOnlySet<string> Phases { get; } = new HashSet<string>(StringComparer.Ordinal) { "before-play", "before-build", "build-wait" };

    /// <summary>The reason when it is one of <see cref="Reasons"/>, else null.</summary>
    public static string? PinReason(string? reason) => reason is not null && Reasons.Contains(reason) ? reason : null;

    /// <summary>
    /// For a wait that ran out or was abandoned, the phase its cause names, or "unknown" when it names
    /// none of <see cref="Phases"/>; null for any other reason.
    /// </summary>
    public static string? PinPhase(string? reason, string? cause) =>
        reason is not null && PhaseReasons.Contains(reason)
            ? cause is not null && Phases.Contains(cause) ? cause : "unknown"
            : null;
}
