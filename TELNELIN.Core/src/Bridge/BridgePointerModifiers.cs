namespace TELNELIN.Core.Bridge;

/// <summary>
/// Keys held during a viewport pointer event. Flags, so several can be held at once; the client
/// sends them in the fixed order shift, ctrl, alt.
/// </summary>
[Flags]
public enum BridgePointerModifiers
{
    None = 0,
    Shift = 1,
    Ctrl = 2,
    Alt = 4
}
