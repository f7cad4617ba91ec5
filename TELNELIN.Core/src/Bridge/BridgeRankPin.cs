namespace TELNELIN.Core.Bridge;

/// <summary>one entry of the <c>rankPinnedBy</c> list: a rank name plus its optional metric
/// and its optional poor-class limit.</summary>
public sealed record BridgeRankPin(string Name, long? Value = null, long? PoorLimit = null);

/// <summary>the bridge's slice of the decimation report, as read by the <c>decimate</c> event.
/// <c>Warning</c> carries the budget-shortfall message; <c>HeldEntries</c> counts the entries
/// that arrived already decimated; the <c>Cut*</c> fields report the cut listener's timing and
/// input checks.</summary>
public sealed record BridgeDecimationSummary(
    int TargetTriangleCount, int EntryCount, long TrianglesBefore, long AllocatedTotal,
    string? Warning, long IneligibleTriangles = 0, int NonReadableEntries = 0, int TinyEntries = 0,
    IReadOnlyList<BridgeDecimationEntryInfo>? Entries = null, long SafetyMarginTriangles = 0,
    int? FinalTriangles = null, int? OverBudgetTriangles = null,
    // the recovery yield: entries that were physically built and their real triangle count
    int? RecoveredEntries = null, long? RecoveredTriangles = null,
    // entries whose rebuild was floored, and those floored at the shell ladder
    int? FlooredEntries = null, int? ShellFlooredEntries = null,
    // trial observability: entries that entered the trial, its duration, its warning and the
    // held, denied and partially held entry counts
    int? TrialEntries = null, long? TrialMs = null, string? TrialWarning = null,
    int? TrialHeldEntries = null, int? TrialDeniedEntries = null, int? TrialHeldPartialEntries = null,
    int? CutEntries = null, long? CutMs = null, int? CutInvalidEntries = null, int HeldEntries = 0, string? CutWarning = null,
    // the path of a partial artifact left by a failed subrun; null on a clean run
    string? FaultedPath = null,
    // the ranks that pinned the quality outcome; null when no rank pinned it
    IReadOnlyList<BridgeRankPin>? RankPinnedBy = null);
