namespace TELNELIN.Licensing;

/// <summary>
/// A billing portal session minted by the Worker: the portal link, and the <c>cus_</c> customer
/// session token that authorises <see cref="IPolarCustomerApiClient"/> calls for the same customer.
/// </summary>
public sealed record PortalSession(Uri Url, string Token);
