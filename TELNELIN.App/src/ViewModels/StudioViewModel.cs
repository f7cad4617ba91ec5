using CommunityToolkit.Mvvm.ComponentModel;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The studio page's own view state when the page is built around one view model (the
/// <c>StudioPage(StudioViewModel)</c> constructor): whether the painter grid is showing.
/// </summary>
public sealed partial class StudioViewModel : BoundObject
{
    /// <summary>Whether the painter grid and its overlay are shown, so that a system colour change repaints them.</summary>
    [ObservableProperty] private bool _cuPainterVisible;
}
