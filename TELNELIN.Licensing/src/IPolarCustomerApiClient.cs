namespace TELNELIN.Licensing;

/// <summary>
/// Direct calls to Polar's own Customer API, authenticated with a <c>cus_</c> customer
/// session token rather than a shared secret.
/// </summary>
public interface IPolarCustomerApiClient
{
    /// <summary>
    /// Fetches the customer's license key. <see cref="LicenseKeyFetchOutcome.NotYet"/> means
    /// Polar has not issued it yet.
    /// </summary>
    Task<LicenseKeyFetchResult> TryGetLicenseKeyAsync(
        string customerSessionToken,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The customer's current subscriptions. Callers looking for the one to act on filter out
    /// those with an <see cref="CustomerSubscription.EndsAt"/>.
    /// </summary>
    Task<IReadOnlyList<CustomerSubscription>?> ListActiveSubscriptionsAsync(
        string customerSessionToken,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces a subscription's price with one on another product.
    /// </summary>
    Task<SubscriptionChangeOutcome> ChangeSubscriptionProductAsync(
        string customerSessionToken,
        string subscriptionId,
        string productId,
        CancellationToken cancellationToken = default);
}
