namespace TELNELIN.Licensing;

/// <summary>
/// Record, so equality compares all six values; null CurrentPeriodEnd and EndsAt allowed.
/// A set EndsAt marks a subscription that is ending or has ended.
/// </summary>
public sealed record CustomerSubscription(
    string Id,
    string ProductId,
    BillingInterval Interval,
    DateTimeOffset? CurrentPeriodEnd = null,
    bool CancelAtPeriodEnd = false,
    DateTimeOffset? EndsAt = null);
