using System.Web;

namespace TELNELIN.Licensing;

/// <summary>
/// Recognises the hosted checkout's return to <see cref="LicensingOptions.CheckoutSuccessPrefix"/>
/// and reads the checkout id and customer session token it carries.
/// </summary>
public static class CheckoutSuccessUrl
{
    /// <summary>
    /// True only for a URL under the prefix that carries both a <c>checkout_id</c> and a
    /// <c>customer_session_token</c>.
    /// </summary>
    public static bool TryParse(Uri uri, Uri prefix, out string checkoutId, out string customerSessionToken)
    {
        var query = HttpUtility.ParseQueryString(uri.Query);
        checkoutId = query["checkout_id"] ?? "";
        customerSessionToken = query["customer_session_token"] ?? "";
        return uri.GetLeftPart(UriPartial.Path).StartsWith(prefix.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase)
            && checkoutId.Length > 0
            && customerSessionToken.Length > 0;
    }
}
