namespace TELNELIN.Licensing;

/// <summary>
/// The phases of <see cref="IPurchaseFlowService.CompleteAsync"/>, for surfacing progress while a
/// buyer waits on the browser-to-app return.
/// </summary>
public enum PurchasePhase
{
    /// <summary>
    /// Reported in this order during completion.
    /// </summary>
    ConfirmingPayment,
    WaitingForKey,
    Activating,
}
