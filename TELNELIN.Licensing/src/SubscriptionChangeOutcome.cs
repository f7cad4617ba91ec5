/*
 * Results of ChangeSubscriptionProductAsync replacing a subscription's price with another
 * product's price.
 */
namespace TELNELIN.Licensing;

public enum SubscriptionChangeOutcome
{
    Ok,
    PaymentRequired,
    Forbidden,
    NotFound,
    Unreachable,
}
