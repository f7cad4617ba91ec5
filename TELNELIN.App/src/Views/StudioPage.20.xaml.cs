using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
}
