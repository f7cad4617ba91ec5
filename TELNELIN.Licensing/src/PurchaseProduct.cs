namespace TELNELIN.Licensing;

/// <summary>
/// Which product a Polar checkout buys, passed to <see cref="IPurchaseWorkerClient.CreateCheckoutAsync"/>.
/// </summary>
public enum PurchaseProduct
{
    /// <summary>The Pro subscription.</summary>
    Pro,

    /// <summary>The Commercial subscription.</summary>
    Commercial,
}
