using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace TELNELIN.App.Views;

/// <summary>
/// Keeps the title bar's caption (drag) region on the shell's drag strip. With
/// <c>ExtendsContentIntoTitleBar</c> set, the region is recomputed whenever the
/// shell's layout or the window's scale changes. The caption buttons stay where
/// they are — the insets are read back from the title bar and the region ends
/// clear of them.
/// </summary>
internal sealed class TitleBarRegionKeeper
{
    private readonly AppShell _shell;
    private readonly AppWindowTitleBar _titleBar;
    private readonly InputNonClientPointerSource _regions;
    /// <summary>
    /// The last rectangle sent, kept in physical pixels. It starts as all zeros, so the first
    /// nonzero result is always sent.
    /// </summary>
    private (int X, int Y, int Width, int Height) _applied;
    private bool _watchingScale;

    public TitleBarRegionKeeper(Window window, AppShell shell)
    {
        _shell = shell;
        _titleBar = window.AppWindow.TitleBar;
        _regions = InputNonClientPointerSource.GetForWindowId(window.AppWindow.Id);
        shell.LayoutUpdated += (_, _) => Apply();
    }

    /// <summary>
    /// LayoutUpdated fires often, so the region is pushed only when the rounded rectangle differs
    /// from the last one sent.
    /// </summary>
    public void Apply()
    {
        if (_shell.TitleBarDragRegion is not FrameworkElement region) return;
        // Before the drag strip is laid out it has no root or no size, and the call waits for a
        // later layout pass.
        if (region.XamlRoot is not { } root || region.ActualWidth <= 0 || region.ActualHeight <= 0) return;
        // The XamlRoot is only reachable once the strip is in the tree, so the scale watcher is
        // attached here, once.
        if (!_watchingScale)
        {
            _watchingScale = true;
            // The scale factor changes when the window moves to a monitor with a different DPI.
            root.Changed += (_, _) => Apply();
        }

        var bounds = region.TransformToVisual(null).TransformBounds(
            new Windows.Foundation.Rect(0, 0, region.ActualWidth, region.ActualHeight));
        // Layout runs in DIPs while SetRegionRects takes physical pixels. For example, 100 DIPs at
        // scale 1.5 becomes 150 px.
        var scale = root.RasterizationScale;
        // The left edge is clamped to the left inset, and the right edge stops before the caption
        // buttons. The width is held at zero or more when the two overlap.
        var x = Math.Max((int)Math.Round(bounds.X * scale), _titleBar.LeftInset);
        var right = Math.Min((int)Math.Round(bounds.Right * scale), (int)Math.Round(root.Size.Width * scale) - _titleBar.RightInset);
        var next = (x, (int)Math.Round(bounds.Y * scale), Math.Max(right - x, 0), (int)Math.Round(bounds.Height * scale));
        if (next == _applied) return;
        _applied = next;
        _regions.SetRegionRects(NonClientRegionKind.Caption, [new RectInt32(next.x, next.Item2, next.Item3, next.Item4)]);
    }
}
