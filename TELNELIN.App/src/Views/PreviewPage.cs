using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Controls;
using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

/// <summary>
/// The studio's preview card: the live viewport of the editor's scene for its
/// <see cref="ViewModel"/>. The remaining properties are the layout values the studio markup
/// hands it (its chrome, focus view, transform mode and overlay margins).
/// </summary>
public sealed partial class PreviewPage : UserControl
{
    private readonly ViewportHost _viewport = new();
    private PreviewViewModel? _viewModel;

    public PreviewPage()
    {
        Content = _viewport;
    }

    /// <summary>The preview view model whose frames the viewport shows.</summary>
    public PreviewViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            _viewModel = value;
            _viewport.Source = value;
        }
    }

    /// <summary>The viewport this page hosts.</summary>
    public ViewportHost Viewport => _viewport;

    public object? Chrome { get; set; }

    public string? ItemFocusView { get; set; }

    public string? DirectTransform { get; set; }

    public double PlayAreaOverlayMargin { get; set; }

    public Thickness IssueContinueMargin { get; set; }
}
