/*
 * Results UpgradeToCommercialAsync reports for moving a Pro subscription to Commercial.
 */
namespace TELNELIN.Licensing;

public enum UpgradeOutcome
{
    Upgraded,
    PaymentRequired,
    NotEntitled,
    NothingToUpgrade,
    TimedOut,
    Unreachable,
}
