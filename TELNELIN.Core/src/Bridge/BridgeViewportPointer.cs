/*
 * Immutable record types that hold viewport pointer results, surface placement options, gizmo
 * state and the on-screen positions of gizmo handles.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeViewportPointerResult(
    BridgeViewportHover Hover,
    bool Consumed,
    BridgeDragTransform? Transform = null);

/// <summary>
/// With no arguments, there is no offset, +Y is up, and rotation is not kept.
/// </summary>
public sealed record BridgeSurfaceOptions(
    double Offset = 0.0,
    BridgeSurfaceUp Up = BridgeSurfaceUp.PlusY,
    bool KeepRotation = false);

public sealed record BridgeViewportGizmoState(
    BridgeGizmoMode Mode,
    BridgeGizmoSpace? Space,
    string? Target,
    bool Found,
    string? Reason = null,
    BridgeAttachmentLocks? Locked = null,
    BridgeGizmoPivot? Pivot = null);

public sealed record BridgeFramePoint(double X, double Y);

public sealed record BridgeGizmoHandle(
    string Handle,
    double X,
    double Y,
    double LengthPx,
    double NearestOtherPx);

public sealed record BridgeGizmoHandles(
    BridgeGizmoMode Mode,
    string? Target,
    BridgeFramePoint Pivot,
    IReadOnlyList<BridgeGizmoHandle>? Handles = null)
{
    /// <summary>
    /// Replaces the generated positional property so that passing null or omitting Handles in the
    /// constructor yields an empty list, not null.
    /// </summary>
    public IReadOnlyList<BridgeGizmoHandle> Handles { get; init; } = Handles ?? Array.Empty<BridgeGizmoHandle>();
}
