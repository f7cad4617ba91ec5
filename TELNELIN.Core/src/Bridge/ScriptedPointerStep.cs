namespace TELNELIN.Core.Bridge;

/// <summary>
/// One step in the contributor-run scripted viewport-pointer stream
/// (<c>viewport-input-script</c>). Orbit / pan animation lives elsewhere — this carries only the
/// keyframed PointerEvent timeline for shared gesture policy.
/// </summary>
public sealed record ScriptedPointerStep(
    BridgePointerKind Kind,
    double X,
    double Y,
    int Button = 0,
    BridgePointerModifiers Modifiers = BridgePointerModifiers.None);
