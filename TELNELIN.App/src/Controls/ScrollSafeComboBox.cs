using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;

namespace TELNELIN.App.Controls;

/// <summary>
/// A ComboBox whose UserSelectionChanged fires only for selections the user made:
/// open, move and collapse through the popup, or the keyboard while it has
/// focus. The inherited event is also raised by programmatic changes, so a
/// value driven by a document reload would otherwise be written back over
/// its source.
/// </summary>
public sealed class ScrollSafeComboBox : Microsoft.UI.Xaml.Controls.ComboBox
{
    /// <summary>
    /// True while a user gesture is in progress. SelectionChanged is only forwarded while it is
    /// set.
    /// </summary>
    private bool _gesture;

    public ScrollSafeComboBox()
    {
        DropDownOpened += (_, _) => _gesture = true;
        // Lowering the flag right away would drop the selection that commits on close.
        DropDownClosed += (_, _) =>
            // A selection commits after the popup has closed; lower the flag then.
            DispatcherQueue.TryEnqueue(() => _gesture = false);

        SelectionChanged += (_, e) =>
        {
            if (_gesture)
                UserSelectionChanged?.Invoke(this, e);
        };
    }

    public event Microsoft.UI.Xaml.Controls.SelectionChangedEventHandler? UserSelectionChanged;

    // Selects an index as if the user had chosen it.
    internal void SelectAsUser(int index)
    {
        // The previous value is restored rather than set to false, so a call made while the popup
        // is open keeps the popup's gesture alive.
        var gesture = _gesture;
        _gesture = true;
        try { SelectedIndex = index; }
        finally { _gesture = gesture; }
    }

    // Arrows, Home and End step through the live value once the box has focus.
    // Those are gestures.
    protected override void OnKeyDown(KeyRoutedEventArgs e)
    {
        var gesture = _gesture;
        _gesture = true;
        try { base.OnKeyDown(e); }
        finally { _gesture = gesture; }
    }

    // Typed-ahead selection is a selection as well: the first letter moves
    // straight to a value and raises SelectionChanged even while the popup
    // stays closed.
    protected override void OnCharacterReceived(CharacterReceivedRoutedEventArgs e)
    {
        var gesture = _gesture;
        _gesture = true;
        try { base.OnCharacterReceived(e); }
        finally { _gesture = gesture; }
    }

    // A wheel over a closed box would change its value; scroll the page instead.
    protected override void OnPointerWheelChanged(PointerRoutedEventArgs e)
    {
        if (!IsDropDownOpen)
        {
            // Always handled; the wheel goes to the scrolling ancestor.
            e.Handled = true;
            // The event is handled before it is forwarded, so the base ComboBox never steps its
            // selection from the wheel.
            TELNELIN.App.Controls.VisualTree.ForwardWheelToScrollAncestor(this, e);
            return;
        }

        base.OnPointerWheelChanged(e);
    }
}
