namespace TELNELIN.Core.Bridge;

/// <summary>
/// The kind of keyboard-driven modal transform running in the viewport.
/// </summary>
public enum BridgeModalKind
{
    Move,
    Rotate,
    Scale
}
