namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why a row's paired action is unavailable, one reason per case. First fact wins, as
/// everywhere: a pending socket move outranks the wrong-state gates. Pure, so tests cover the rules.
/// </summary>
public static class AbilityRowWhyNot
{
    /// <summary>
    /// These keys are public so tests and callers can compare against the exact reason a row
    /// returns.
    /// </summary>
    public const string ShippedNeedsProjectKey = "DisabledReason_AbilityShippedNeedsProject";
    public const string ShippedPlayModeKey = "DisabledReason_AbilityShippedPlayMode";
    public const string SocketPendingKey = "DisabledReason_AbilitySocketPending";

    /// <summary>A custom entry, an implicit menu or a live shipped list can be edited; a pending socket move blocks it first.</summary>
    public static ReasonKey? Edit(bool custom, bool implicitMenu, bool shippedLive, bool socketPending, bool playMode = false)
        => socketPending ? new(SocketPendingKey)
            : (custom || implicitMenu || shippedLive) ? null : NoLiveList(playMode);

    /// <summary>Hide counts the shipped list's rows, so it needs a live shipped list.</summary>
    public static ReasonKey? Hide(bool shippedLive, bool playMode = false) => shippedLive ? null : NoLiveList(playMode);

    /// <summary>The no-live-list reason, which in Play Mode names Play Mode.</summary>
    private static ReasonKey NoLiveList(bool playMode) => new(playMode ? ShippedPlayModeKey : ShippedNeedsProjectKey);

    /// <summary>Restore is unavailable while a socket move is pending.</summary>
    public static ReasonKey? Restore(bool socketPending) => socketPending ? new(SocketPendingKey) : null;
}
