using System.Net;
using System.Net.Http;

namespace TELNELIN.Licensing;

/// <summary>
/// Activates and deactivates a key on this device through Polar's customer-portal license-key
/// endpoints under <see cref="LicensingOptions.PolarApiBase"/>, which need no secret, only the
/// organization id.
/// </summary>
public sealed class PolarPortalClient : IPolarPortalClient
{
    private readonly HttpClient _http;
    private readonly LicensingOptions _options;

    public PolarPortalClient(HttpClient http, LicensingOptions options)
    {
        _http = http;
        _options = options;
    }

    public async Task<ActivationResult> ActivateAsync(
        string key,
        string label,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(
            HttpMethod.Post,
            LicensingHttp.Endpoint(_options.PolarApiBase, "customer-portal/license-keys/activate"),
            new { key, organizationId = _options.PolarOrganizationId, label, conditions });
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        if (response is null)
        {
            return new ActivationResult(ActivationOutcome.Unreachable);
        }

        if (!response.IsSuccessStatusCode)
        {
            // Polar answers 404 for a key it never issued and 403 once the key's activation limit
            // is used up; any other client error is a key it will not activate, and a server error
            // says nothing about the key.
            return new ActivationResult(response.StatusCode switch
            {
                HttpStatusCode.NotFound => ActivationOutcome.UnknownKey,
                HttpStatusCode.Forbidden => ActivationOutcome.LimitReached,
                < HttpStatusCode.InternalServerError => ActivationOutcome.KeyNotActivatable,
                _ => ActivationOutcome.Unreachable,
            });
        }

        var body = await LicensingHttp.ReadAsync<ActivationRead>(response, cancellationToken).ConfigureAwait(false);
        return body is { Id.Length: > 0, LicenseKey.CustomerId: { } customerId }
            ? new ActivationResult(
                ActivationOutcome.Activated,
                new LicenseActivation(key, body.Id, label, conditions, customerId, body.CreatedAt ?? DateTimeOffset.UtcNow))
            : new ActivationResult(ActivationOutcome.Unreachable);
    }

    public async Task<bool> DeactivateAsync(
        string key,
        string activationId,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(
            HttpMethod.Post,
            LicensingHttp.Endpoint(_options.PolarApiBase, "customer-portal/license-keys/deactivate"),
            new { key, organizationId = _options.PolarOrganizationId, activationId });
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        return response?.IsSuccessStatusCode == true;
    }

    private sealed record ActivationRead(string? Id, DateTimeOffset? CreatedAt, LicenseKeyRead? LicenseKey);

    private sealed record LicenseKeyRead(string? CustomerId);
}
