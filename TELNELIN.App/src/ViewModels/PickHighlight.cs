/*
 * Holds the bindable state of a highlight marker: Show makes it visible and opaque, Fade only
 * drops opacity so it stays laid out, and Hide does both.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

// The shared highlight marker: shown, faded out, or hidden.
public sealed partial class PickHighlight : BoundObject
{
    [ObservableProperty] public partial Visibility Visibility { get; set; } = Visibility.Collapsed;
    [ObservableProperty] public partial double Opacity { get; set; }

    internal void Show()
    {
        Visibility = Visibility.Visible;
        Opacity = 1;
    }

    internal void Fade() => Opacity = 0;

    internal void Hide()
    {
        Opacity = 0;
        Visibility = Visibility.Collapsed;
    }

}
