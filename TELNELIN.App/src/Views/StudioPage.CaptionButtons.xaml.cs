using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using TELNELIN.App.Controls;
using TELNELIN.App.ViewModels;
using SharpGen.Runtime;
using System.Numerics;
using Windows.Foundation;

namespace TELNELIN.App.Views;

/// <summary>The Studio page's inline caption buttons, and the repaint a system color change asks for.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>The inline caption buttons this page hosts on any version path
    /// (button fallback) - MainWindow hides them outside Studio
    /// exactly as it hides the title-bar buttons.</summary>
    public StackPanel? CaptionButtonsElement => CaptionButtons;

    private readonly StackPanel CaptionButtons = new() { Orientation = Orientation.Horizontal };

    private void OnSystemColorsChanged(object? sender, EventArgs e)
    {
        // While the painter is hidden nothing is repainted, and a color change costs no work.
        if (ViewModel.CuPainterVisible)
        {
            // The grid is rebuilt before the overlay is redrawn, so the overlay is drawn over the
            // new grid.
            RebuildCuPainterGrid();
            RedrawCuPainterOverlay();
        }
    }

    // There is no painter grid to draw in this program.
    private void RebuildCuPainterGrid() { }

    // There is no painter overlay to draw in this program.
    private void RedrawCuPainterOverlay() { }
}
