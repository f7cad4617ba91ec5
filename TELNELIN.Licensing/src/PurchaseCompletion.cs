namespace TELNELIN.Licensing;

/// <summary>
/// Final result of <see cref="IPurchaseFlowService.CompleteAsync"/>: the outcome, the activation
/// outcome once activation was attempted, and the customer portal link after a completed purchase.
/// </summary>
public sealed record PurchaseCompletion(
    PurchaseCompletionOutcome Outcome,
    ActivationOutcome? Activation = null,
    Uri? PortalUrl = null);
