namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why Undo/Redo and the history jump are waiting. Every gate — the grouping lock, the
/// current-step row, a busy restore — is given a reason here, so the pane never goes dark
/// without saying why.
/// </summary>
public static class HistoryWhyNot
{
    public const string NothingToUndoKey = "DisabledReason_HistoryNothingToUndo";
    public const string NothingToRedoKey = "DisabledReason_HistoryNothingToRedo";
    public const string GroupingKey = "DisabledReason_HistoryGrouping";
    public const string CurrentStepKey = "DisabledReason_HistoryCurrentStep";

    /// <summary>
    /// Undo and Redo share one order: attachment, grouping, nothing to step, a busy restore, then
    /// the caller's gate.
    /// </summary>
    public static ReasonKey? Undo(bool attached, bool grouping, bool canUndo, bool busy, ReasonKey? gate) =>
        Step(attached, grouping, canUndo, NothingToUndoKey, busy, gate);

    public static ReasonKey? Redo(bool attached, bool grouping, bool canRedo, bool busy, ReasonKey? gate) =>
        Step(attached, grouping, canRedo, NothingToRedoKey, busy, gate);

    /// <summary>The jump button on every bookmark and timeline row.</summary>
    public static ReasonKey? Jump(bool attached, bool busy, ReasonKey? gate, bool grouping) =>
        !attached ? new ReasonKey(StudioWhyNot.NoAvatarKey) :
        busy ? new ReasonKey(StudioWhyNot.RestoringKey) :
        // The caller's own gate outranks the grouping hint.
        gate ?? (grouping ? new ReasonKey(GroupingKey) : null);

    /// <summary>The "to this version" button on one timeline row: the list's own reason first,
    /// then the one near-miss — this version is the one already live.</summary>
    public static ReasonKey? Row(ReasonKey? list, bool isCurrent) =>
        list ?? (isCurrent ? new ReasonKey(CurrentStepKey) : null);

    /// <summary>
    /// The caller's gate is only reached when every history-specific check passes; a null gate
    /// means enabled.
    /// </summary>
    private static ReasonKey? Step(bool attached, bool grouping, bool can, string nothingKey, bool busy, ReasonKey? gate) =>
        !attached ? new ReasonKey(StudioWhyNot.NoAvatarKey) :
        grouping ? new ReasonKey(GroupingKey) :
        !can ? new ReasonKey(nothingKey) :
        busy ? new ReasonKey(StudioWhyNot.RestoringKey) :
        gate;
}
