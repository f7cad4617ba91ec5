using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>
/// Full-height Library view - the card collection of every imported mod and texture.
/// </summary>
public sealed partial class LibraryPage : Page, ITitleBarHost
{
    /// <summary>
    /// Option shown in the base-game filter combo.
    /// </summary>
    private sealed record BaseFilterOption(string Slug, string Label);
}
