using Microsoft.UI.Xaml;

namespace TELNELIN.App.Views;

/// <summary>
/// A view shown in the shell that decides the window's title bar drag area. The shell asks the
/// current view; a view that doesn't implement this leaves the whole shell as the drag area.
/// </summary>
public interface ITitleBarHost
{
    /// <summary>The element whose bounds are the title bar's caption (drag) region; null leaves the shell as the drag area.</summary>
    UIElement? TitleBarDragRegion { get; }
}
