namespace TELNELIN.Licensing;

/// <summary>
/// Moves the stored activation's subscription to the Commercial product of the same interval,
/// then waits for the license to report Commercial, as the purchase flow waits for its key.
/// </summary>
public sealed class PlanUpgradeService : IPlanUpgradeService
{
    private readonly ILicenseStore _store;
    private readonly IPurchaseWorkerClient _worker;
    private readonly IPolarCustomerApiClient _customerApi;
    private readonly ILicenseService _license;
    private readonly TimeProvider _time;

    /// <summary><paramref name="timeProvider"/> lets tests fast-forward the wait for the new tier.</summary>
    public PlanUpgradeService(
        ILicenseStore store,
        IPurchaseWorkerClient worker,
        IPolarCustomerApiClient customerApi,
        ILicenseService license,
        TimeProvider? timeProvider = null)
    {
        _store = store;
        _worker = worker;
        _customerApi = customerApi;
        _license = license;
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <inheritdoc/>
    public async Task<UpgradeOutcome> UpgradeToCommercialAsync(CancellationToken cancellationToken = default)
    {
        // Without a stored activation there is no subscription this device could change.
        var stored = _store.Load();
        if (stored is null)
        {
            return UpgradeOutcome.NotEntitled;
        }

        // The portal session carries the customer session token the Customer API calls need.
        var session = await _worker.CreatePortalSessionAsync(
            stored.Activation.Key, stored.Activation.ActivationId, stored.Activation.Conditions, cancellationToken).ConfigureAwait(false);
        if (session is null)
        {
            return UpgradeOutcome.Unreachable;
        }

        var subscriptions = await _customerApi.ListActiveSubscriptionsAsync(session.Token, cancellationToken).ConfigureAwait(false);
        var catalog = await _worker.GetCatalogAsync(cancellationToken).ConfigureAwait(false);
        if (subscriptions is null || catalog is null)
        {
            return UpgradeOutcome.Unreachable;
        }

        // The same pick as the subscription overview: the first one not ending.
        var current = subscriptions.FirstOrDefault(s => !s.EndsAt.HasValue);
        var target = current is null ? null : catalog.Id(PurchaseProduct.Commercial, current.Interval);
        if (current is null || current.ProductId == target)
        {
            return UpgradeOutcome.NothingToUpgrade;
        }

        var change = await _customerApi.ChangeSubscriptionProductAsync(session.Token, current.Id, target!, cancellationToken).ConfigureAwait(false);
        switch (change)
        {
            case SubscriptionChangeOutcome.Ok:
                break;
            case SubscriptionChangeOutcome.PaymentRequired:
                return UpgradeOutcome.PaymentRequired;
            case SubscriptionChangeOutcome.Forbidden:
                return UpgradeOutcome.NotEntitled;
            case SubscriptionChangeOutcome.NotFound:
                return UpgradeOutcome.NothingToUpgrade;
            default:
                return UpgradeOutcome.Unreachable;
        }

        // The tier follows the subscription through Polar's webhook to the Worker, so the change is
        // only done once a validate reports Commercial.
        var deadline = _time.GetUtcNow() + PurchaseFlowService.KeyPollWindow;
        while (true)
        {
            var snapshot = await _license.RefreshAsync(cancellationToken).ConfigureAwait(false);
            if (snapshot.IsCommercialEntitled)
            {
                return UpgradeOutcome.Upgraded;
            }

            if (_time.GetUtcNow() + PurchaseFlowService.KeyPollInterval > deadline)
            {
                return UpgradeOutcome.TimedOut;
            }

            await Task.Delay(PurchaseFlowService.KeyPollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }
}
