namespace TELNELIN.Core.Bridge;

// The pointer seam: where an H-key drag and a freshly entered gizmo mode go once an editor is interactively dragging
// on the owner's behalf, and where the modal overlay's claim and the model's render state arrive once the user is an
// inch from setting one and we said so. Selection rides the same object as a one-way send - the modal machine sends
// picks and receives back only that it skipped one during a drag - and the two directions are kept separate so a
// recording fake cannot pass by quoting itself back.
// Every member of this seam speaks about the project its feed is bound to, and the sink is where that is enforced:
// a return the workspace has since bound away from is reported back (the ApplyDragResult contract) or handed nowhere,
// so a drag that ends in the wrong tab or a selection that lands in the wrong workspace cannot happen.
public interface IViewportPointerSink
{
    // Drag modals are an optimisation over the fallback path, never a requirement: while the gesture counts as a
    // no-op the machine relinquishes to ShowAsync with only the old reason left, so the eventual drag commits through
    // the ordinary preview.
    bool IsPointerEditing { get; }

    /// <summary>
    /// Button and modifiers travel with the point so the editor can tell an orbit from a pick.
    /// </summary>
    Task<BridgeViewportPointerResult> SendPointerAsync(BridgePointerKind kind, ViewportFramePoint point, int button, BridgePointerModifiers modifiers);

    /// <summary>
    /// The state returned is the editor's, and the caller treats it as the modal's truth rather
    /// than its own guess.
    /// </summary>
    Task<BridgeViewportModalState> StartModalAsync(BridgeModalKind kind, ViewportFramePoint point);

    /// <summary>
    /// Null arguments leave that constraint unchanged; plane true constrains to the plane normal to
    /// the axis.
    /// </summary>
    Task<BridgeViewportModalState> ConstrainModalAsync(BridgeModalAxis? axis, bool plane, BridgeGizmoSpace? space);

    /// <summary>
    /// Null clears a typed value and returns the modal to free dragging.
    /// </summary>
    Task<BridgeViewportModalState> SetModalValueAsync(double? amount);

    /// <summary>
    /// One-way: there is no reply, and a pick skipped during a drag is reported through
    /// ModalChanged.
    /// </summary>
    void SelectFromHover(BridgeViewportHover hover);

    void ClearSelection();

    void SelectGizmoMode(BridgeGizmoMode mode);

    /// <summary>
    /// A result for a project the workspace has since left is reported back or dropped, never
    /// applied to the wrong tab.
    /// </summary>
    void ApplyDragResult(BridgeDragTransform result);

    /// <summary>
    /// Lets the caller reflect the modal's current state in the UI.
    /// </summary>
    void ModalChanged(ViewportModalStatus status);

}
