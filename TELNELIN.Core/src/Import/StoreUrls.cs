/*
 * Checks that a product page address is absolute https, lowercases the host, splits the path into
 * non-empty segments and picks the store by host. Each store has its own rule for where the id
 * sits, and any failure resets the store to Unknown and returns false.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>Recognises a store's product page address and the product id it carries.</summary>
public static class StoreUrls
{
    /// <summary>
    /// True for an https product page of a known store: Booth (<c>…booth.pm/…/items/{id}</c>),
    /// Gumroad (<c>…gumroad.com/l/{id}</c>), Payhip (<c>payhip.com/b/{id}</c>) or Jinxxy
    /// (<c>jinxxy.com/{creator}/{id}</c>).
    /// </summary>
    public static bool TryParseProductPage(Uri? page, out AssetStore store, out string? productId)
    {
        store = AssetStore.Unknown;
        productId = null;
        if (page is not { IsAbsoluteUri: true } || page.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }

        var host = page.Host.ToLowerInvariant();
        var segments = page.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        (store, productId) = host switch
        {
            _ when IsHost(host, "booth.pm") => (AssetStore.Booth, After(segments, "items") is { } id && id.All(char.IsAsciiDigit) ? id : null),
            _ when IsHost(host, "gumroad.com") => (AssetStore.Gumroad, After(segments, "l")),
            _ when IsHost(host, "payhip.com") => (AssetStore.Payhip, After(segments, "b")),
            _ when IsHost(host, "jinxxy.com") => (AssetStore.Jinxxy, segments.Length == 2 ? segments[1] : null),
            _ => (AssetStore.Unknown, null),
        };
        // A known host without a usable id is not reported as that store.
        if (productId is null)
        {
            store = AssetStore.Unknown;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches the domain or any subdomain; the leading dot keeps a host like notbooth.pm from
    /// matching booth.pm.
    /// </summary>
    private static bool IsHost(string host, string domain) => host == domain || host.EndsWith("." + domain, StringComparison.Ordinal);

    private static string? After(string[] segments, string marker)
    {
        var index = Array.IndexOf(segments, marker);
        return index >= 0 && index + 1 < segments.Length && segments[index + 1].Length > 0 ? segments[index + 1] : null;
    }
}
