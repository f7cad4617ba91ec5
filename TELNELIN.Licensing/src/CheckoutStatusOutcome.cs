/*
 * Possible results of looking up an existing checkout's status through the Worker.
 */
namespace TELNELIN.Licensing;

public enum CheckoutStatusOutcome
{
    Found,
    UnknownCheckout,
    Unreachable,
}
