/*
 * Each call builds a request with LicensingHttp under PolarApiBase, sends it with the customer
 * session token as bearer, and reduces the reply to a small result. No response at all, from a
 * network failure or timeout, becomes Unreachable or a null list. Bodies arrive as a Page<T>
 * wrapper, read with the shared snake_case JSON options. PlanUpgradeService lists active
 * subscriptions first, then changes the product of the one it picks.
 */
using System.Net;
using System.Net.Http;

namespace TELNELIN.Licensing;

/// <summary>
/// Calls Polar's customer-portal API under <see cref="LicensingOptions.PolarApiBase"/> with the
/// customer session token as the bearer; a 401 means Polar rejected the token.
/// </summary>
public sealed class PolarCustomerApiClient : IPolarCustomerApiClient
{
    private readonly HttpClient _http;
    private readonly LicensingOptions _options;

    public PolarCustomerApiClient(HttpClient http, LicensingOptions options)
    {
        _http = http;
        _options = options;
    }

    public async Task<LicenseKeyFetchResult> TryGetLicenseKeyAsync(
        string customerSessionToken,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(
            HttpMethod.Get,
            LicensingHttp.Endpoint(_options.PolarApiBase, "customer-portal/license-keys/"),
            bearer: customerSessionToken);
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        // The 401 is tested before the body is read, because ReadAsync would turn it into null and
        // so into Unreachable; a null response passes this test through the null-conditional.
        if (response?.StatusCode is HttpStatusCode.Unauthorized)
        {
            return new LicenseKeyFetchResult(LicenseKeyFetchOutcome.Unauthorized);
        }

        var page = response is null ? null : await LicensingHttp.ReadAsync<Page<LicenseKeyRead>>(response, cancellationToken).ConfigureAwait(false);
        // A non-success status, an unparseable body or a page without an items array all read as
        // Unreachable, while an empty items list reaches the NotYet branch below.
        if (page?.Items is null)
        {
            return new LicenseKeyFetchResult(LicenseKeyFetchOutcome.Unreachable);
        }

        // Only a granted key can be activated; until the webhook grants one, the list answers
        // "not yet".
        var key = page.Items.FirstOrDefault(k => k.Status == "granted" && !string.IsNullOrEmpty(k.Key))?.Key;
        return key is null
            ? new LicenseKeyFetchResult(LicenseKeyFetchOutcome.NotYet)
            : new LicenseKeyFetchResult(LicenseKeyFetchOutcome.Found, key);
    }

    public async Task<IReadOnlyList<CustomerSubscription>?> ListActiveSubscriptionsAsync(
        string customerSessionToken,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(
            HttpMethod.Get,
            LicensingHttp.Endpoint(_options.PolarApiBase, "customer-portal/subscriptions/?active=true"),
            bearer: customerSessionToken);
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        // A null response, a non-success status or a missing items array all give null, which
        // PlanUpgradeService reports as Unreachable; an empty list is a valid answer meaning no
        // active subscriptions.
        var page = response is null ? null : await LicensingHttp.ReadAsync<Page<SubscriptionRead>>(response, cancellationToken).ConfigureAwait(false);
        return page?.Items?
            .Select(s => new CustomerSubscription(s.Id, s.ProductId, s.RecurringInterval, s.CurrentPeriodEnd, s.CancelAtPeriodEnd, s.EndsAt))
            .ToList();
    }

    public async Task<SubscriptionChangeOutcome> ChangeSubscriptionProductAsync(
        string customerSessionToken,
        string subscriptionId,
        string productId,
        CancellationToken cancellationToken = default)
    {
        // Escaping keeps an id containing '/' or '?' inside one path segment; the anonymous body
        // serialises as product_id through the snake_case naming policy.
        using var request = LicensingHttp.Request(
            HttpMethod.Patch,
            LicensingHttp.Endpoint(_options.PolarApiBase, "customer-portal/subscriptions/" + Uri.EscapeDataString(subscriptionId)),
            new { productId },
            customerSessionToken);
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        if (response is null)
        {
            return SubscriptionChangeOutcome.Unreachable;
        }

        // Any 2xx counts as Ok without reading the body; unlisted statuses such as 500 fall into
        // Unreachable, and 401 and 403 both become Forbidden, which PlanUpgradeService reports as
        // NotEntitled.
        return response.IsSuccessStatusCode
            ? SubscriptionChangeOutcome.Ok
            : response.StatusCode switch
            {
                HttpStatusCode.PaymentRequired => SubscriptionChangeOutcome.PaymentRequired,
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => SubscriptionChangeOutcome.Forbidden,
                HttpStatusCode.NotFound => SubscriptionChangeOutcome.NotFound,
                _ => SubscriptionChangeOutcome.Unreachable,
            };
    }

    private sealed record Page<T>(IReadOnlyList<T>? Items);

    private sealed record LicenseKeyRead(string? Key, string? Status);

    /// <summary>
    /// Properties bind from snake_case fields such as recurring_interval and ends_at, and the enum
    /// converter reads the interval from its snake_case string.
    /// </summary>
    private sealed record SubscriptionRead(
        string Id,
        string ProductId,
        BillingInterval RecurringInterval,
        DateTimeOffset? CurrentPeriodEnd,
        bool CancelAtPeriodEnd,
        DateTimeOffset? EndsAt);
}
