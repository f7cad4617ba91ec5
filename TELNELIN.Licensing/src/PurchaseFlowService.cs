namespace TELNELIN.Licensing;

/// <summary>Completes a purchase after the checkout page closes - confirm payment, fetch the key, activate.
/// The caller (the desktop dialog) only opens the browser; everything the purchase needs happens behind
/// this one call, because two of the three steps are waits and the consumer's just sits on a spinner
/// covering all three.</summary>
/// <remarks>
/// <para>
/// DISTINCT FAILURES, NOT ONE. A paying customer used to see a bare error, which reads exactly like a
/// defective product. The session token - not the checkout id - is the one key that survives every
/// branch here, so the caller can always offer the same recovery on any failure.
/// </para>
/// </remarks>
public sealed class PurchaseFlowService : IPurchaseFlowService
{
    /// <summary>How often to ask Polar whether the order is paid.</summary>
    internal static readonly TimeSpan PaymentPollInterval = TimeSpan.FromSeconds(1);

    /// <summary>How long to wait for payment to register.</summary>
    /// <remarks>
    /// WHY SHORT. The key is the state that matters: once it exists the purchase is complete regardless
    /// of what this says, and once the order is cancelled the key never arrives and the window would be
    /// pointless. So this only decides which label ends a wait that ran out, and the key wait runs
    /// after it either way.
    /// </remarks>
    internal static readonly TimeSpan PaymentPollWindow = TimeSpan.FromSeconds(15);

    private readonly IPurchaseWorkerClient _worker;
    private readonly IPolarCustomerApiClient _customerApi;
    private readonly ILicenseService _license;
    private readonly ILicenseStore _store;
    private readonly TimeProvider _time;

    /// <summary>Creates the service over its four dependencies; <paramref name="timeProvider"/> lets tests fast-forward the poll windows.</summary>
    public PurchaseFlowService(
        IPurchaseWorkerClient worker,
        IPolarCustomerApiClient customerApi,
        ILicenseService license,
        ILicenseStore store,
        TimeProvider? timeProvider = null)
    {
        _worker = worker;
        _customerApi = customerApi;
        _license = license;
        _store = store;
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <inheritdoc/>
    public async Task<PurchaseCompletion> CompleteAsync(
        string checkoutId,
        string customerSessionToken,
        IProgress<PurchasePhase>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(checkoutId);
        ArgumentException.ThrowIfNullOrEmpty(customerSessionToken);

        progress?.Report(PurchasePhase.ConfirmingPayment);
        // The result is kept, not acted on: a false here never ends the flow, because the key can
        // still arrive and is checked next regardless.
        var paid = await ConfirmPaymentAsync(checkoutId, cancellationToken).ConfigureAwait(false);

        progress?.Report(PurchasePhase.WaitingForKey);
        var fetched = await WaitForKeyAsync(customerSessionToken, cancellationToken).ConfigureAwait(false);
        // Only Found carries a key; every other outcome ends the purchase before activation is
        // attempted.
        if (fetched.Outcome != LicenseKeyFetchOutcome.Found)
        {
            var outcome = fetched.Outcome switch
            {
                LicenseKeyFetchOutcome.Unauthorized => PurchaseCompletionOutcome.SessionRejected,

                // DISTINGUISH "PAID, BUT PROVISIONING IS SLOW" FROM "NEVER PAID". Same exit code,
                // different thing to tell the customer: one means their key is seconds away and support
                // should hear about it, the other means the checkout was abandoned. Only true once the
                // status check said "paid" - otherwise every window that simply ran out would report a
                // convincing delay.
                LicenseKeyFetchOutcome.NotYet when paid => PurchaseCompletionOutcome.KeyTimedOut,
                LicenseKeyFetchOutcome.NotYet => PurchaseCompletionOutcome.PaymentNotConfirmed,
                _ => PurchaseCompletionOutcome.Unreachable,
            };
            // No activation outcome or portal link accompanies these failures, only the mapped
            // outcome.
            return new PurchaseCompletion(outcome);
        }

        progress?.Report(PurchasePhase.Activating);
        // Found is the only outcome reaching this line, which is why the key is dereferenced
        // without a null check.
        var activation = await _license.ActivateAsync(fetched.Key!, cancellationToken).ConfigureAwait(false);
        if (activation != ActivationOutcome.Activated)
        {
            // The activation outcome travels with the failure so the caller can report the
            // specific reason.
            return new PurchaseCompletion(PurchaseCompletionOutcome.ActivationFailed, activation);
        }

        // BEST EFFORT. The key is activated and TELNELIN already works, so a missing portal session must not
        // turn the dialog into an error - the receipt is waiting in the inbox either way.
        var portalUrl = await PortalUrlAsync(cancellationToken).ConfigureAwait(false);
        return new PurchaseCompletion(PurchaseCompletionOutcome.Activated, activation, portalUrl);
    }

    /// <summary>Waits for the checkout to actually be paid, because the checkout page closing says nothing about payment.</summary>
    /// <returns>False when the window ran out without ever seeing "paid"; the caller waits for the key anyway.</returns>
    /// <remarks>
    /// TREATS "UNMEASURED" AS A RETRY, NOT AN ANSWER. An unreachable Worker says nothing about the
    /// checkout, and reporting it as "your payment did not go through" would be a confident lie - the
    /// same shape as the provisioning-timeout lie this type exists to avoid.
    /// </remarks>
    private async Task<bool> ConfirmPaymentAsync(string checkoutId, CancellationToken cancellationToken)
    {
        // The deadline is fixed once before the first poll, so slow status calls eat into the 15s
        // window rather than extending it; the first status request always goes out, even with a
        // zero window.
        var deadline = _time.GetUtcNow() + PaymentPollWindow;
        while (true)
        {
            // Any outcome other than Found-and-paid or UnknownCheckout, including Found with Paid
            // false, falls through to the deadline check and is retried.
            var status = await _worker.GetCheckoutStatusAsync(checkoutId, cancellationToken).ConfigureAwait(false);

            // PAID IS TERMINAL and nothing else is. Asking Polar by name is what stopped the false
            // "did not go through" - there is no status string to get wrong any more.
            if (status is { Outcome: CheckoutStatusOutcome.Found, Paid: true })
            {
                return true;
            }

            // THE ONLY TRUE "NO": Polar has no such checkout, and never will. Stop here rather than
            // burning the window - this is the one definitive answer that does not need more waiting.
            if (status.Outcome == CheckoutStatusOutcome.UnknownCheckout)
            {
                return false;
            }

            // NEXT POLL WOULD RUN PAST THE DEADLINE. Step 2 always runs, so returning here does not
            // skip waiting for the key - it just decides which label ends the wait if the key ran
            // out too. Strict inequality, so a poll landing exactly on the boundary still runs.
            if (_time.GetUtcNow() + PaymentPollInterval > deadline)
            {
                return false;
            }

            // Delaying through the injected TimeProvider is what lets tests advance the clock;
            // cancellation here surfaces as an exception, not as a false result.
            await Task.Delay(PaymentPollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Polls Polar until the license key is issued, waiting out the webhook that provisions it.</summary>
    /// <remarks>
    /// Webhook delivery takes seconds in practice and can exceed a minute on a bad day, so this asks the
    /// authenticated key endpoint with the customer session token until the key appears. The poll needs
    /// no interaction, which is what makes a window wider than the 15s payment one affordable.
    /// </remarks>
    private async Task<LicenseKeyFetchResult> WaitForKeyAsync(string customerSessionToken, CancellationToken cancellationToken)
    {
        // Measured from when the key wait starts, after payment confirmation returns, so the worst
        // case for both steps is roughly 15s plus 90s plus request time.
        var deadline = _time.GetUtcNow() + KeyPollWindow;
        // Starts false so that a window in which every poll was unmeasured reports Unreachable
        // rather than NotYet.
        var sawDefinitiveAnswer = false;

        while (true)
        {
            var fetched = await _customerApi.TryGetLicenseKeyAsync(customerSessionToken, cancellationToken)
                .ConfigureAwait(false);

            switch (fetched.Outcome)
            {
                case LicenseKeyFetchOutcome.Found:
                case LicenseKeyFetchOutcome.Unauthorized:
                    return fetched;
                case LicenseKeyFetchOutcome.NotYet:
                    // One NotYet anywhere in the window is enough: later unmeasured polls never
                    // reset the flag.
                    sawDefinitiveAnswer = true;
                    break;

                // Unmeasured: neither an answer nor proof of absence, so the flag stays as it is.
            }

            // THE OFFLINE PATH: not one measurement in the whole window means the outcome is unknown,
            // so say so instead of calling it a timeout everyone would then distrust.
            if (_time.GetUtcNow() + KeyPollInterval > deadline)
            {
                // With a 90s window and 2s interval this is reached after about 45 polls, fewer if
                // requests themselves are slow.
                return sawDefinitiveAnswer
                    ? new LicenseKeyFetchResult(LicenseKeyFetchOutcome.NotYet)
                    : new LicenseKeyFetchResult(LicenseKeyFetchOutcome.Unreachable);
            }

            await Task.Delay(KeyPollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// EXISTING KEY ONLY. The portal session is requested for the activation just stored, so with
    /// nothing stored there is no link to offer.
    /// </summary>
    private async Task<Uri?> PortalUrlAsync(CancellationToken cancellationToken)
    {
        // The portal link is built from whatever the store returns after activation, not from the
        // fetched key directly.
        var stored = _store.Load();
        // A null store result or a null portal session both yield a null link; neither is reported
        // as a failure.
        return stored is null
            ? null
            : (await _worker.CreatePortalSessionAsync(
                    stored.Activation.Key,
                    stored.Activation.ActivationId,
                    stored.Activation.Conditions,
                    cancellationToken)
                .ConfigureAwait(false))?.Url;
    }

    /// <summary>How often to ask whether Polar has issued the key yet.</summary>
    internal static readonly TimeSpan KeyPollInterval = TimeSpan.FromSeconds(2);

    /// <summary>How long to wait for the key.</summary>
    /// <remarks>
    /// NOT the payment window's 15s. A slow delivery that succeeds is strictly better than a timeout
    /// that hands the buyer a retry button.
    /// </remarks>
    internal static readonly TimeSpan KeyPollWindow = TimeSpan.FromSeconds(90);
}
