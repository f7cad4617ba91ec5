using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

/// <summary>Studio page. Shows the skeleton, objects, transform, attachment, plug,
/// socket, anchor and surface sections, bound to the transform view model.</summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
}
