using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Controls;

/// <summary>
/// A content host that takes an element still held by another host: the element is first
/// detached from its old parent, where a plain ContentControl would throw that the element is
/// already the child of another element. The studio moves its panels between hosts this way.
/// </summary>
public sealed class SafeContentHost : ContentControl
{
    public SafeContentHost()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        if (newContent is FrameworkElement { Parent: { } parent } element && !ReferenceEquals(parent, this))
        {
            switch (parent)
            {
                case Panel panel: panel.Children.Remove(element); break;
                case ContentControl host: host.Content = null; break;
                case Border border: border.Child = null; break;
            }
        }
        base.OnContentChanged(oldContent, newContent);
    }
}
