/*
 * The subscription billing period that CreateCheckoutAsync buys, either monthly or yearly.
 */
namespace TELNELIN.Licensing;

public enum BillingInterval
{
    Month,
    Year,
}
