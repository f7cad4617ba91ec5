namespace TELNELIN.Licensing;

/// <summary>
/// Record, so equality compares all five values; null CurrentPeriodEnd allowed.
/// </summary>
public sealed record CustomerSubscription(
    string Id,
    string ProductId,
    BillingInterval Interval,
    DateTimeOffset? CurrentPeriodEnd = null,
    bool CancelAtPeriodEnd = false);
