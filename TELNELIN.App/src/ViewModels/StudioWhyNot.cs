using TELNELIN.Core.Bridge;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why the Studio's model-touching buttons are waiting. One reason slot per button
/// (<see cref="ReasonKey"/>), with the shared forms factored here so the buttons that say
/// "Working on it" can never disagree about it: a caller passes its own <c>Busy</c> /
/// <c>StatusMessage</c> and gets back either the shared "busy" reason or null.
/// </summary>
public static class StudioWhyNot
{
    public const string BusyKey = "DisabledReason_StudioBusy";

    /// <summary>A busy reason carrying the current status line: <c>{0}</c> is that status,
    /// trimmed.</summary>
    public const string BusyFormatKey = "DisabledReason_StudioBusyFormat";
    public const string RestoringKey = "DisabledReason_StudioRestoring";
    public const string TestingKey = "DisabledReason_StudioTesting";
    public const string NoAvatarKey = "DisabledReason_StudioNoAvatar";
    public const string NoBaseKey = "DisabledReason_StudioNoBase";
    public const string TestRunningKey = "DisabledReason_StudioTestRunning";
    public const string UnappliedKey = "DisabledReason_StudioUnapplied";
    public const string TakeOverUpdateKey = "DisabledReason_StudioTakeOverUpdate";
    public const string SocketNoSizeKey = "DisabledReason_StudioSocketNoSize";

    /// <summary>
    /// A blank status gives the plain busy wording. Otherwise the trimmed status fills {0}.
    /// </summary>
    public static ReasonKey Busy(string? status)
    {
        return string.IsNullOrWhiteSpace(status)
            ? new ReasonKey(BusyKey)
            : new ReasonKey(BusyFormatKey, status.Trim());
    }

    /// <summary>The shared "another operation is running" reason for a caller WITHOUT a more
    /// specific mutation state of its own. Callers that also wait on a recover or a running test
    /// read <see cref="Modify"/>.</summary>
    public static ReasonKey? WhileBusy(bool busy, string? status) =>
        busy ? Busy(status) : null;

    /// <summary>What is stopping the selected AVATAR from being changed right now: a busy
    /// operation, a recover, or a running test, in that order.</summary>
    public static ReasonKey? Modify(bool busy, string? status, bool restoring, bool testing) =>
        busy ? Busy(status) :
        restoring ? new ReasonKey(RestoringKey) :
        testing ? new ReasonKey(TestingKey) :
        null;

    /// <summary>What is stopping an avatar test from running right now: no avatar, no base,
    /// a busy operation, a recover, or a test that is already running.</summary>
    public static ReasonKey? Test(bool hasAvatar, bool previewable, bool busy, string? status, bool restoring, bool testing) =>
        !hasAvatar ? new ReasonKey(NoAvatarKey) :
        !previewable ? new ReasonKey(NoBaseKey) :
        busy ? Busy(status) :
        restoring ? new ReasonKey(RestoringKey) :
        testing ? new ReasonKey(TestRunningKey) :
        null;

    /// <summary>What is stopping a SOCKET's size from being changed right now: every reason the
    /// avatar cannot be MODIFIED at all, then the one gate only a socket has — its mesh carries
    /// no size for the dial to show.</summary>
    public static ReasonKey? SizeMode(ReasonKey? modify, bool scaleAvailable) =>
        modify ?? (scaleAvailable ? null : new ReasonKey(SocketNoSizeKey));

    /// <summary>What is stopping an on-avatar Apply (or the Storage Studio's Upload) right now:
    /// no base, then the caller's modify reason, then unapplied edits, then an owed take-over
    /// update.</summary>
    public static ReasonKey? Upload(bool hasBase, ReasonKey? modify, bool abilitiesUnapplied, bool transformsUnapplied, bool takeOverUpdateOwed = false) =>
        !hasBase ? new ReasonKey(NoBaseKey) :
        modify ?? (abilitiesUnapplied || transformsUnapplied ? new ReasonKey(UnappliedKey) :
            takeOverUpdateOwed ? new ReasonKey(TakeOverUpdateKey) : null);
}
