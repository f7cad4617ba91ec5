namespace TELNELIN.Core.Bridge;

/// <summary>
/// The axis a modal transform is constrained to.
/// </summary>
public enum BridgeModalAxis
{
    X,
    Y,
    Z
}
