/*
 * Turns a store product page address into page metadata. StoreUrls.TryParseProductPage first
 * checks the address and supplies the store and product id, then the page HTML is downloaded and
 * scanned with regular expressions. Meta finds the first meta tag whose property or name equals
 * the wanted key, and Attribute reads quoted values from it. PageTitle is the fallback when
 * og:title gives nothing. Unrecognised addresses and failed or timed-out requests return null.
 */
using System.Net;
using System.Text.RegularExpressions;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// Reads a product page's title and preview image from its Open Graph tags
/// (<c>og:title</c>, <c>og:image</c>); the store and product id come from the address.
/// </summary>
public sealed partial class StoreMetadataFetcher(HttpClient http, TimeProvider time) : IStoreMetadataFetcher
{
    /// <inheritdoc />
    public async Task<StorePageMetadata?> FetchAsync(Uri productUrl, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(productUrl);
        if (!StoreUrls.TryParseProductPage(productUrl, out var store, out var productId))
        {
            return null;
        }

        string html;
        // A request error or a timeout returns null, but a cancellation the caller asked for still
        // propagates as an exception.
        try
        {
            html = await http.GetStringAsync(productUrl, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is HttpRequestException
            || error is TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // Only an absolute https image is kept as a preview, as the store browser does.
        var image = Meta(html, "og:image");
        // ProductId cannot be null here, because TryParseProductPage returns true only when it
        // found an id.
        return new StorePageMetadata
        {
            Store = store,
            ProductId = productId!,
            Url = productUrl,
            Title = Meta(html, "og:title") ?? PageTitle(html),
            ThumbnailUrl = Uri.TryCreate(image, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps ? uri : null,
            ViewedAt = time.GetUtcNow(),
        };
    }

    private static string? PageTitle(string html) =>
        Title().Match(html) is { Success: true } title ? WebUtility.HtmlDecode(title.Groups[1].Value) : null;

    private static string? Meta(string html, string property)
    {
        foreach (Match tag in MetaTag().Matches(html))
        {
            // A tag counts when either its property or its name attribute equals the key, compared
            // case-sensitively.
            if (Attribute(tag.Value, "property") == property || Attribute(tag.Value, "name") == property)
            {
                // The first matching tag decides: if its content is missing or empty the result is
                // null, even when a later tag would match.
                return Attribute(tag.Value, "content") is { Length: > 0 } content ? WebUtility.HtmlDecode(content) : null;
            }
        }

        return null;
    }

    private static string? Attribute(string tag, string name)
    {
        var match = Regex.Match(tag, name + @"\s*=\s*(?:""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        // Group 1 holds a double-quoted value and group 2 a single-quoted one; unquoted values are
        // not recognised.
        return match.Success ? match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value : null;
    }

    [GeneratedRegex(@"<meta\b[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex MetaTag();

    [GeneratedRegex(@"<title[^>]*>([^<]*)</title>", RegexOptions.IgnoreCase)]
    private static partial Regex Title();
}
