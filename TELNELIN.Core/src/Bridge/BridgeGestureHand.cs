namespace TELNELIN.Core.Bridge;

/// <summary>
/// The hand whose gesture the avatar test sets.
/// </summary>
public enum BridgeGestureHand
{
    Left,
    Right
}
