namespace TELNELIN.Licensing;

/// <summary>
/// Resolves the subscription an activation owns, from the live store. It relays the
/// activation's validation conditions through
/// <see cref="IPurchaseWorkerClient.CreatePortalSessionAsync"/>, and the Worker — never this
/// class — recovers the customer from the key.
/// </summary>
public sealed class SubscriptionInfoService(
    ILicenseStore store,
    IPurchaseWorkerClient worker,
    IPolarCustomerApiClient customerApi) : ISubscriptionInfoService
{
    /// <inheritdoc/>
    public async Task<Uri?> GetPortalUrlAsync(CancellationToken cancellationToken = default)
    {
        // A null session means no stored license or no portal from the Worker; both surface as no
        // URL.
        var session = await MintSessionAsync(cancellationToken).ConfigureAwait(false);
        return session?.Url;
    }

    /// <inheritdoc/>
    public async Task<SubscriptionOverview?> GetOverviewAsync(CancellationToken cancellationToken = default)
    {
        // Overview needs the session token too, so without a session there is nothing to list.
        var session = await MintSessionAsync(cancellationToken).ConfigureAwait(false);
        if (session is null)
            return null;

        var subscriptions = await customerApi.ListActiveSubscriptionsAsync(session.Token, cancellationToken).ConfigureAwait(false);
        // Subscriptions with an EndsAt are skipped; the first without one is taken as current, and
        // none leaves dates empty.
        var current = subscriptions?.FirstOrDefault(s => !s.EndsAt.HasValue);

        // The portal URL is still returned when no current subscription is found, with a null
        // renewal date and not cancelling.
        return new SubscriptionOverview(session.Url, current?.CurrentPeriodEnd, current?.CancelAtPeriodEnd ?? false);
    }

    private async Task<PortalSession?> MintSessionAsync(CancellationToken cancellationToken)
    {
        // No stored activation means there is no key to relay, so no Worker call is made.
        var stored = store.Load();
        if (stored is null)
            return null;

        return await worker.CreatePortalSessionAsync(
            stored.Activation.Key, stored.Activation.ActivationId, stored.Activation.Conditions, cancellationToken).ConfigureAwait(false);
    }
}
