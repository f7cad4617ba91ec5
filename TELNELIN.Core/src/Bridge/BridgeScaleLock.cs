namespace TELNELIN.Core.Bridge;

/// <summary>
/// How an attachment's scale is locked: not at all, to uniform scaling, or fully.
/// </summary>
public enum BridgeScaleLock
{
    None,
    Uniform,
    Locked
}
