namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Over <see cref="HttpClient"/>. A <c>GET</c> whose response body is never
/// read: only the status code matters.
/// </summary>
public sealed class HttpUsageTransport : IUsageTransport
{
    /// <summary>
    /// Shared and not owned here, so it is never disposed by this class.
    /// </summary>
    private readonly HttpClient _http;

    /// <param name="http">The shared client.</param>
    public HttpUsageTransport(HttpClient http) => _http = http;

    public async Task<bool> SendAsync(Uri ping, CancellationToken cancellationToken)
    {
        try
        {
            // ResponseHeadersRead returns once headers arrive, since the body is never read;
            // disposing the response releases the connection.
            using var response = await _http.GetAsync(
                ping, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch (Exception e) when (
            e is HttpRequestException or TaskCanceledException)
        {
            // Network failures and timeouts count as a failed send, so the caller keeps the ping
            // for a later retry instead of crashing.
            return false;
        }
    }
}
