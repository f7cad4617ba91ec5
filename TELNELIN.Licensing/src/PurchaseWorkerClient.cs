/*
 * Wraps the Worker's purchase endpoints in typed results. Each method builds a request against
 * WorkerBase with LicensingHttp.Request, sends it through LicensingHttp.SendAsync and reads the
 * body into a private nullable record, where a null response counts as no answer. The record is
 * then checked for the fields a result needs. Checkout creation and status map failures to outcome
 * enums. Catalog, prices and portal sessions return null on any failure.
 */
using System.Net;
using System.Net.Http;

namespace TELNELIN.Licensing;

/// <summary>
/// Calls the Worker's purchase endpoints under <see cref="LicensingOptions.WorkerBase"/>:
/// checkout creation and status, the product catalog, display prices and portal sessions.
/// </summary>
public sealed class PurchaseWorkerClient : IPurchaseWorkerClient
{
    private readonly HttpClient _http;
    private readonly LicensingOptions _options;

    public PurchaseWorkerClient(HttpClient http, LicensingOptions options)
    {
        _http = http;
        _options = options;
    }

    public async Task<CheckoutCreateResult> CreateCheckoutAsync(
        PurchaseProduct product,
        BillingInterval interval,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(HttpMethod.Post, Endpoint("checkout"), new { product, interval });
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        // No response or any 5xx counts as Unreachable, so only non-success codes below 500 reach
        // the next branch: 503 gives Unreachable, 429 gives RateLimited, 400 gives NotConfigured.
        if (response is null || (int)response.StatusCode >= 500)
        {
            return new CheckoutCreateResult(CheckoutCreateOutcome.Unreachable);
        }

        if (!response.IsSuccessStatusCode)
        {
            // A Worker that answers but will not create the checkout has no sale set up for it.
            return new CheckoutCreateResult(response.StatusCode == HttpStatusCode.TooManyRequests
                ? CheckoutCreateOutcome.RateLimited
                : CheckoutCreateOutcome.NotConfigured);
        }

        var session = await LicensingHttp.ReadAsync<CheckoutRead>(response, cancellationToken).ConfigureAwait(false);
        // A success whose body lacks a non-empty id or a url still yields Unreachable rather than
        // Created.
        return session is { Id.Length: > 0, Url: { } url }
            ? new CheckoutCreateResult(CheckoutCreateOutcome.Created, new CheckoutSession(session.Id, url, session.ExpiresAt))
            : new CheckoutCreateResult(CheckoutCreateOutcome.Unreachable);
    }

    public async Task<CheckoutStatusResult> GetCheckoutStatusAsync(
        string checkoutId,
        CancellationToken cancellationToken = default)
    {
        // Escaping keeps a slash or question mark in the id inside one path segment.
        using var request = LicensingHttp.Request(HttpMethod.Get, Endpoint("checkout/" + Uri.EscapeDataString(checkoutId)));
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        // Only 404 is singled out; other statuses are not checked here, so the outcome rests on
        // whether ReadAsync yields a body.
        if (response?.StatusCode == HttpStatusCode.NotFound)
        {
            return new CheckoutStatusResult(CheckoutStatusOutcome.UnknownCheckout);
        }

        // With no response nothing is read, and a null status below becomes Unreachable.
        var status = response is null ? null : await LicensingHttp.ReadAsync<StatusRead>(response, cancellationToken).ConfigureAwait(false);
        return status is null
            ? new CheckoutStatusResult(CheckoutStatusOutcome.Unreachable)
            : new CheckoutStatusResult(CheckoutStatusOutcome.Found, status.Paid, status.CustomerId);
    }

    public Task<ProductCatalog?> GetCatalogAsync(CancellationToken cancellationToken = default)
        => GetAsync<ProductCatalog>("catalog", cancellationToken);

    public Task<DisplayPrices?> GetPricesAsync(CancellationToken cancellationToken = default)
        => GetAsync<DisplayPrices>("prices", cancellationToken);

    public async Task<PortalSession?> CreatePortalSessionAsync(
        string key,
        string activationId,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(HttpMethod.Post, Endpoint("portal-session"), new { key, activationId, conditions });
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        var session = response is null ? null : await LicensingHttp.ReadAsync<PortalSessionRead>(response, cancellationToken).ConfigureAwait(false);
        // Null unless both a url and a non-empty token were read, so a refusal and an unreachable
        // Worker look the same to callers.
        return session is { Url: { } url, Token.Length: > 0 } ? new PortalSession(url, session.Token) : null;
    }

    private Uri Endpoint(string path) => LicensingHttp.Endpoint(_options.WorkerBase, path);

    /// <summary>
    /// Shared by the catalog and prices calls: null with no response, otherwise whatever ReadAsync
    /// gives for T.
    /// </summary>
    private async Task<T?> GetAsync<T>(string path, CancellationToken cancellationToken)
        where T : class
    {
        using var request = LicensingHttp.Request(HttpMethod.Get, Endpoint(path));
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        return response is null ? null : await LicensingHttp.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Members are nullable so a partial body deserializes and the pattern checks above decide what
    /// counts as complete.
    /// </summary>
    private sealed record CheckoutRead(string? Id, Uri? Url, DateTimeOffset? ExpiresAt);

    private sealed record StatusRead(bool Paid, string? CustomerId);

    private sealed record PortalSessionRead(Uri? Url, string? Token);
}
