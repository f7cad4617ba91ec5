using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Controls;

namespace TELNELIN.App.Views;

/// <summary>Asks before a destructive action: the remove button is the primary one, Cancel the default.</summary>
internal static class DestructiveConfirmDialog
{
    /// <summary>True only when the user chose the remove button; a cancel or a dialog that could not open gives false.</summary>
    internal static async Task<bool> ShowAsync(XamlRoot xamlRoot, string title, string body, string removeButtonText)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            Title = title,
            Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = removeButtonText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary;
    }
}
