namespace TELNELIN.Core.Telemetry;

/// <summary>
/// <see cref="Empty"/> and <see cref="Failed"/> are different results: the first is a fact about the
/// captures (nothing was turned on, so nothing was captured), the second is a fact about the disk or
/// the accounts the destination is under. Collapsing them is exactly the bug this type exists to
/// prevent — "Couldn't save" over an empty opt-in page reads as a fault the support flow cannot act
/// on, while "Nothing to report" is the truthful answer.
/// </summary>
public enum SupportReportOutcome
{
    /// <summary>
    /// The archive was fully written and moved into place at the destination.
    /// </summary>
    Written,

    /// <summary>
    /// A previously saved copy remains at the chosen location, but the replacement could not be
    /// staged there (usually because that file is open). Distinct from <see cref="Failed"/>: retrying
    /// or choosing another directory is a correct recovery from this result.
    /// </summary>
    DestinationInUse,

    /// <summary>
    /// Any other IO or access failure; the destination keeps whatever it held before.
    /// </summary>
    Failed,
    /// <summary>
    /// Not produced by BuildAsync; callers can check HasCapturedData first to choose this result.
    /// </summary>
    Empty,
}
