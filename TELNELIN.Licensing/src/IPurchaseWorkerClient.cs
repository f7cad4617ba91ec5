namespace TELNELIN.Licensing;

/// <summary>
/// Talks to the Worker's purchase endpoints.
/// </summary>
public interface IPurchaseWorkerClient
{
    /// <summary>
    /// Pairs a product with its interval; the Worker chooses the matching price.
    /// </summary>
    Task<CheckoutCreateResult> CreateCheckoutAsync(
        PurchaseProduct product,
        BillingInterval interval,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The checkout id comes from a previously created checkout.
    /// </summary>
    Task<CheckoutStatusResult> GetCheckoutStatusAsync(
        string checkoutId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The launch products the Worker sells, or <c>null</c> when nothing comes back.
    /// </summary>
    Task<ProductCatalog?> GetCatalogAsync(CancellationToken cancellationToken = default);

    /// <summary>Both tiers' subscription prices from the payment processor, in local currency.</summary>
    Task<DisplayPrices?> GetPricesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Mints a billing portal session for an activation, by relaying its validation
    /// conditions to the Worker so it can recover the owning customer from the key.
    /// A <c>null</c> return covers every case a caller should treat as "no portal".
    /// </summary>
    Task<PortalSession?> CreatePortalSessionAsync(
        string key,
        string activationId,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default);
}
