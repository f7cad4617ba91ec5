using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace TELNELIN.App.Controls;

/// <summary>
/// The thin grip along a studio panel's edge: pressing and dragging it reports how far the
/// pointer moved, so the page can move or resize the panel; the cursor shows a move arrow.
/// </summary>
public sealed partial class DragStructureRibbon : Grid
{
    private Point? _start;

    /// <summary>Raised while dragging, with the offset from where the drag started.</summary>
    public event TypedEventHandler<DragStructureRibbon, Point>? DragDelta;

    /// <summary>Raised when the pointer is released or the capture is lost.</summary>
    public event TypedEventHandler<DragStructureRibbon, Point>? DragCompleted;

    public DragStructureRibbon()
    {
        // A transparent fill, so the whole ribbon takes pointer input.
        Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeAll);
        PointerPressed += OnPressed;
        PointerMoved += OnMoved;
        PointerReleased += (_, e) => End(e.GetCurrentPoint(this).Position);
        PointerCaptureLost += (_, e) => End(e.GetCurrentPoint(this).Position);
    }

    private void OnPressed(object sender, PointerRoutedEventArgs e)
    {
        _start = e.GetCurrentPoint(this).Position;
        CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void OnMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_start is not { } start)
            return;
        var at = e.GetCurrentPoint(this).Position;
        DragDelta?.Invoke(this, new Point(at.X - start.X, at.Y - start.Y));
    }

    private void End(Point at)
    {
        if (_start is not { } start)
            return;
        _start = null;
        ReleasePointerCaptures();
        DragCompleted?.Invoke(this, new Point(at.X - start.X, at.Y - start.Y));
    }
}
