namespace TELNELIN.Core.Bridge;

/// <summary>
/// What a pointer event sent to the editor viewport is: press, drag, release, plain hover, or a
/// gesture called off.
/// </summary>
public enum BridgePointerKind
{
    Down,
    Move,
    Up,
    Hover,
    Cancel
}
