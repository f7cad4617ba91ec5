namespace TELNELIN.Licensing;

/// <summary>
/// What the client may show about a subscription without bringing its own HTTP client: the
/// portal link and the customer-owned renewal/end date. Produced by
/// <see cref="ISubscriptionInfoService"/>, which keeps every Polar call out of the UI.
/// </summary>
public sealed record SubscriptionOverview(Uri PortalUrl, DateTimeOffset? RenewsAt, bool CancelAtPeriodEnd);
