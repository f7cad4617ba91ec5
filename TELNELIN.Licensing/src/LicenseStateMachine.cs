// LicenseStateMachine.cs — Pure offline-grace reducer for license state.
//
// All timing decisions are deterministic against injected times; no I/O.

namespace TELNELIN.Licensing;

public static class LicenseStateMachine
{
    // How long the last good validate keeps the license usable while no trusted
    // response can be had.
    public static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(14);
    /// <summary>
    /// Clock set back up to an hour from the latest seen time is accepted; further back ends grace.
    /// </summary>
    public static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromHours(1);

    // Exhaustive switch: an outcome without a branch throws instead of silently reusing
    // another branch's verdict. The Unknown and Unreachable outcomes are grace-eligible
    // indeterminate states.
    public static LicenseSnapshot Apply(
        ValidationResult result,
        LicenseTier lastGoodTier,
        DateTimeOffset? lastGoodValidateAt,
        DateTimeOffset? maxSeenAt,
        string? displayKey,
        DateTimeOffset now)
    {
        return result.Outcome switch
        {
            ValidateOutcome.Active => new LicenseSnapshot(
                LicenseStatus.Active,
                EffectiveTier(result, lastGoodTier),
                displayKey,
                now),

            // Definitive server outcomes.
            ValidateOutcome.Lapsed => new LicenseSnapshot(LicenseStatus.Lapsed, LicenseTier.Free, displayKey, lastGoodValidateAt),

            ValidateOutcome.Expired => new LicenseSnapshot(LicenseStatus.Expired, LicenseTier.Free, displayKey, lastGoodValidateAt),

            ValidateOutcome.ConditionsMismatch => new LicenseSnapshot(LicenseStatus.ConditionsMismatch, LicenseTier.Free, displayKey, lastGoodValidateAt),

            ValidateOutcome.UnknownKey => new LicenseSnapshot(LicenseStatus.UnknownKey, LicenseTier.Free, displayKey, lastGoodValidateAt),

            // Indeterminate states fall back on offline grace.
            ValidateOutcome.Unknown or ValidateOutcome.Unreachable => InGrace(lastGoodValidateAt, maxSeenAt, now)
                ? new LicenseSnapshot(LicenseStatus.OfflineGrace, lastGoodTier, displayKey, lastGoodValidateAt)
                : new LicenseSnapshot(LicenseStatus.GraceExpired, LicenseTier.Free, displayKey, lastGoodValidateAt),

            _ => throw new ArgumentOutOfRangeException(nameof(result), result.Outcome, "Unhandled validate outcome."),
        };
    }

    // In grace iff a last-good validate timestamp exists, the clock has not rolled back past
    // max(validatedAt, maxSeenAt) by more than the tolerance, and at most OfflineGrace has
    // passed since the last good validate.
    private static bool InGrace(DateTimeOffset? lastGoodValidateAt, DateTimeOffset? maxSeenAt, DateTimeOffset now)
    {
        // A license never validated has no grace at all.
        if (lastGoodValidateAt is not { } validatedAt)
        {
            return false;
        }

        // Using the later of the validate time and MaxSeenAt stops the clock being set back to
        // stretch grace. Example: validated day 1, seen day 10, now day 5 gives now before latest
        // minus 1 hour, so grace ends.
        DateTimeOffset latest = maxSeenAt is { } seen && seen > validatedAt ? seen : validatedAt;
        if (now < latest - ClockRollbackTolerance)
        {
            return false;
        }

        // Inclusive bound: exactly 14 days after the last good validate is still in grace;
        // measured from the validate time, not from MaxSeenAt.
        return now - validatedAt <= OfflineGrace;
    }

    // A fallback-sourced tier never drops below the last good tier. Live and Cached
    // sources pass through.
    private static LicenseTier EffectiveTier(ValidationResult result, LicenseTier lastGoodTier)
    {
        // Relies on LicenseTier ordering, with higher values as higher tiers. Example: Fallback
        // Free with last good Pro gives Pro; Live Free gives Free.
        return result.TierSource == TierSource.Fallback && lastGoodTier > result.Tier ? lastGoodTier : result.Tier;
    }
}
