/*
 * Possible results of asking the Worker to create a hosted checkout for a product.
 */
namespace TELNELIN.Licensing;

public enum CheckoutCreateOutcome
{
    Created,
    NotConfigured,
    RateLimited,
    Unreachable,
}
