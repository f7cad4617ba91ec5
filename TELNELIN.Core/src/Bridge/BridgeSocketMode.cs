namespace TELNELIN.Core.Bridge;

/// <summary>
/// How a socket receives a plug. Unknown stands for a mode word this build does not know; no
/// socket is ever created in it.
/// </summary>
public enum BridgeSocketMode
{
    Auto,
    Hole,
    Ring,
    RingOneWay,
    Unknown
}
