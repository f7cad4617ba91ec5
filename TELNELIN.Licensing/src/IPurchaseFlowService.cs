namespace TELNELIN.Licensing;

/// <summary>
/// The completion arm of a hosted-checkout purchase — the half that runs after the Worker has
/// created a checkout and handed the buyer a URL. Confirms the payment, waits for the license
/// key, then activates it, reporting each <see cref="PurchasePhase"/> along the way.
/// </summary>
public interface IPurchaseFlowService
{
    /// <summary>
    /// The customer session token authorises the Polar Customer API calls that fetch the key.
    /// </summary>
    Task<PurchaseCompletion> CompleteAsync(
        string checkoutId,
        string customerSessionToken,
        IProgress<PurchasePhase>? progress = null,
        CancellationToken cancellationToken = default);
}
