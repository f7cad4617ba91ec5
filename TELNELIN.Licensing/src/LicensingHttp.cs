using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELNELIN.Licensing;

/// <summary>
/// What the licensing HTTP clients share: the snake_case JSON both the Worker and Polar speak,
/// endpoint paths under a configured base, and the one place a transport failure becomes
/// "no response".
/// </summary>
internal static class LicensingHttp
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
    };

    /// <summary>
    /// Appends the path to the base instead of resolving it, so a base with a path of its own
    /// (Polar's <c>/v1</c>) keeps it.
    /// </summary>
    public static Uri Endpoint(Uri baseUri, string path) => new(baseUri.AbsoluteUri.TrimEnd('/') + "/" + path);

    /// <summary>
    /// A request with an optional JSON body and an optional bearer token.
    /// </summary>
    public static HttpRequestMessage Request(HttpMethod method, Uri uri, object? body = null, string? bearer = null)
    {
        var request = new HttpRequestMessage(method, uri);
        if (body is not null)
        {
            request.Content = new StringContent(JsonSerializer.Serialize(body, Json), System.Text.Encoding.UTF8, "application/json");
        }

        if (bearer is not null)
        {
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearer);
        }

        return request;
    }

    /// <summary>
    /// Sends the request; <c>null</c> means no response arrived (network failure or timeout).
    /// The caller's own cancellation still throws.
    /// </summary>
    public static async Task<HttpResponseMessage?> SendAsync(HttpClient http, HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            return await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is HttpRequestException
            || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            return null;
        }
    }

    /// <summary>
    /// The body of a successful response read as <typeparamref name="T"/>; <c>null</c> for any
    /// other status or a body that does not parse.
    /// </summary>
    public static async Task<T?> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        where T : class
    {
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        try
        {
            return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is JsonException or NotSupportedException or HttpRequestException)
        {
            return null;
        }
    }
}
