/*
 * The session's liveness is read through a callback on each IsPointerEditing access, so the sink
 * follows the session without being told when it ends. Bridge failures reach callers as a null
 * result instead of an exception.
 */
namespace TELNELIN.Core.Bridge;

/// <summary>
/// Viewport pointer sink for a PhysBone grab session: pointer events go straight to the editor
/// bridge while the session is live; modal transforms and selection are not handled.
/// </summary>
public sealed class PhysBoneGrabPointerSink : IViewportPointerSink
{
    private readonly IUnityBridgeClient _bridge;
    private readonly Func<bool> _sessionLive;

    public PhysBoneGrabPointerSink(IUnityBridgeClient bridge, Func<bool> sessionLive)
    {
        _bridge = bridge;
        _sessionLive = sessionLive;
    }

    /// <summary>
    /// Evaluated on every read and never cached, so the caller's delegate alone decides when
    /// pointer editing stops.
    /// </summary>
    public bool IsPointerEditing => _sessionLive();

    public async Task<BridgeViewportPointerResult?> SendPointerAsync(
        BridgePointerKind kind,
        ViewportFramePoint point,
        int button,
        BridgePointerModifiers modifiers)
    {
        try
        {
            // Frame coordinates pass through unchanged, together with the button and modifiers.
            return await _bridge.SendViewportPointerAsync(
                kind, point.X, point.Y, button, modifiers);
        }
        catch (BridgeException)
        {
            // Only BridgeException is turned into null; any other exception type still propagates
            // to the caller.
            return null;
        }
    }

    /// <summary>
    /// Returns an already-completed null task, so awaiting callers get no modal state and no bridge
    /// call is made.
    /// </summary>
    public Task<BridgeViewportModalState?> StartModalAsync(
        BridgeModalKind kind,
        ViewportFramePoint point) =>
        Task.FromResult<BridgeViewportModalState?>(null);

    public Task<BridgeViewportModalState?> ConstrainModalAsync(
        BridgeModalAxis? axis,
        bool plane,
        BridgeGizmoSpace? space) =>
        Task.FromResult<BridgeViewportModalState?>(null);

    public Task<BridgeViewportModalState?> SetModalValueAsync(double? amount) =>
        Task.FromResult<BridgeViewportModalState?>(null);

    public void SelectFromHover(BridgeViewportHover hover)
    {
    }

    public void ClearSelection()
    {
    }

    public void SelectGizmoMode(BridgeGizmoMode mode)
    {
    }

    public void ApplyDragResult(BridgeDragTransform result)
    {
    }

    public void ModalChanged(ViewportModalStatus status)
    {
    }
}
