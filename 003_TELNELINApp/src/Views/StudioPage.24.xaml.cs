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
using TELNELIN.App.Rendering;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Analysis;
using TELNELIN.Core.Cinema;
using TELNELIN.Core.Cropping;
using TELNELIN.Core.Tweens;
using TELNELIN.Detection.Geometry;
using TELNELIN.Detection.Recording;
using SharpGen.Runtime;
using System.Numerics;
using Windows.Foundation;
using TELNELIN.App.Core.IO;

namespace TELNELIN.App.Views;

/// <summary>The Studio page. Owns its viewmodel and session.
/// Opening a recording discovers and loads its camera tracks headlessly (INV-RP-5) -
/// without switching the app's active camera. That is exactly the bridge the subject
/// timeline needs: the active camera can stay on subject #1 while subject #2 keeps
/// recording, because Studio reads tracks on demand instead of through the app's
/// single shared camera manager.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>The inline caption buttons this page hosts on any version path
    /// (button fallback, FEAT-UI-01 Slice 6d) - MainWindow hides them outside Studio
    /// exactly as it hides the title-bar buttons.</summary>
    public StackPanel? CaptionButtonsElement => CaptionButtons;

    public StudioPage()
    {
        // The view model is created before InitializeComponent, so markup that reads ViewModel
        // while the component is set up finds it already assigned.
        ViewModel = new StudioViewModel();
        InitializeComponent();
        // Loaded, not the constructor: the page's own title-bar host resolves through
        // its window, which does not exist until the hierarchy mounts - the constructor
        // body runs under InitializeComponent, before any parent is set.
        Loaded += OnLoaded;
        // The 3D exit is the Player's three-exit contract (plan, 5d): leaving play or
        // plan goes toward a stopped, paused playhead. The page members exist by the
        // time the Studio instance sets .Content (it builds the page first), while
        // OnNavigatedTo is the Studio singleton's standing hook - it carries no page
        // reference, and this page resolves its own title-bar host at that time.
        ViewModel.LeaveToTimeline = LeaveToBrowseTimelineAsync;
        // These callbacks are wired in the constructor, so they are in place before the page can
        // raise any request through the view model.
        ViewModel.PossessRequested = OnPossessRequested;
        ViewModel.DepthVizRequested = OnDepthVizRequestedAsync;

        // The CU painter grid and overlay follow the system colors, so a change in those colors
        // has to repaint them.
        SystemColorModel.ColorsChanged += OnSystemColorsChanged;
    }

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
}
