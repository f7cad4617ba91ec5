using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Controls;

/// <summary>
/// The invitation a list shows in its place while it is empty: a glyph, a heading and a message.
/// It is visible only while <see cref="IsActive"/>.
/// </summary>
public sealed partial class StudioInvitation : StackPanel
{
    private readonly FontIcon _glyph = new() { FontSize = 32 };
    private readonly TextBlock _heading = new() { FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap, Opacity = 0.8, HorizontalAlignment = HorizontalAlignment.Center };

    public StudioInvitation()
    {
        Spacing = 8;
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        Visibility = Visibility.Collapsed;
        Children.Add(_glyph);
        Children.Add(_heading);
        Children.Add(_message);
    }

    public bool IsActive
    {
        get => Visibility == Visibility.Visible;
        set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public string Glyph { get => _glyph.Glyph; set => _glyph.Glyph = value; }

    public string Heading { get => _heading.Text; set => _heading.Text = value; }

    public string Message { get => _message.Text; set => _message.Text = value; }
}
