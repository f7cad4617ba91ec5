using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace TELNELIN.App.Converters;

/// <summary>
/// Shows an element for <c>true</c> and collapses it otherwise; the application resource
/// <c>BoolToVisibilityConverter</c> that the pages' bindings name.
/// </summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
        => value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => value is Visibility.Visible;
}
