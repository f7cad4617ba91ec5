namespace TELNELIN.Licensing;

/// <summary>
/// The client's one answer to "what does my subscription look like" — the billing portal link
/// and the subscription's renewal/end date — so the in-app Pro surfaces relay through the
/// Worker instead of calling Polar themselves.
/// Null means "not available right now" and every caller hides its row.
/// </summary>
public interface ISubscriptionInfoService
{
    /// <summary>The billing portal session URL for the current activation, if it resolves.</summary>
    Task<Uri?> GetPortalUrlAsync(CancellationToken cancellationToken = default);

    /// <summary>The current subscription's period end / cancellation state, if it resolves.</summary>
    Task<SubscriptionOverview?> GetOverviewAsync(CancellationToken cancellationToken = default);
}
