using System.Net;
using System.Net.Http;

namespace TELNELIN.Licensing;

/// <summary>
/// Revalidates an activation with <c>POST {WorkerBase}/validate</c>. The Worker answers with the
/// outcome and the tier it found; a 404 means it knows no such key.
/// </summary>
public sealed class LicensingWorkerClient : ILicensingWorkerClient
{
    private readonly HttpClient _http;
    private readonly LicensingOptions _options;

    public LicensingWorkerClient(HttpClient http, LicensingOptions options)
    {
        _http = http;
        _options = options;
    }

    public async Task<ValidationResult> ValidateAsync(
        string key,
        string activationId,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default)
    {
        using var request = LicensingHttp.Request(
            HttpMethod.Post,
            LicensingHttp.Endpoint(_options.WorkerBase, "validate"),
            new { key, activationId, conditions });
        using var response = await LicensingHttp.SendAsync(_http, request, cancellationToken).ConfigureAwait(false);
        if (response is null)
        {
            return new ValidationResult(ValidateOutcome.Unreachable);
        }

        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return new ValidationResult(ValidateOutcome.UnknownKey);
        }

        // Any other answer that does not parse is a response without a resolvable outcome.
        var body = await LicensingHttp.ReadAsync<ValidateResponse>(response, cancellationToken).ConfigureAwait(false);
        return body is { Outcome: { } outcome }
            ? new ValidationResult(outcome, body.Tier ?? LicenseTier.Free, body.TierSource ?? TierSource.Live)
            : new ValidationResult(ValidateOutcome.Unknown);
    }

    private sealed record ValidateResponse(ValidateOutcome? Outcome, LicenseTier? Tier, TierSource? TierSource);
}
