/*
 * How a hosted-checkout purchase completion ended, successfully activated or at which failing
 * step.
 */
namespace TELNELIN.Licensing;

public enum PurchaseCompletionOutcome
{
    Activated,
    PaymentNotConfirmed,
    KeyTimedOut,
    SessionRejected,
    ActivationFailed,
    Unreachable,
}
