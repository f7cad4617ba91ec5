/*
 * Builds and shows two lighting-preset dialogs, both themed to the current element theme and
 * hosted on the caller's XamlRoot. The naming dialog yields the trimmed name on Save and null
 * otherwise, while the delete dialog yields true only on confirmation.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>The lighting preset dialogs: naming a preset and confirming its deletion.</summary>
internal static class LightingPresetDialogs
{
    /// <summary>
    /// The text box starts with initialName, so one dialog serves both new names and renames.
    /// </summary>
    internal static async Task<string?> AskNameAsync(
        XamlRoot xamlRoot, ILocalizedStrings strings, string title, string initialName)
    {
        var nameBox = new TextBox
        {
            Header = strings["Studio_LightingNameHeader"],
            MaxLength = 64,
            Text = initialName,
            MinWidth = 320,
        };
        AutomationProperties.SetAutomationId(nameBox, "LightingPresetNameBox");
        var dialog = new ContentDialog
        {
            Tag = "LightingPresetName",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = title,
            Content = nameBox,
            PrimaryButtonText = strings["Studio_LightingNameSave"],
            CloseButtonText = strings["Studio_LightingCancel"],
            DefaultButton = ContentDialogButton.Primary,
        };

        // LightingPresetWhyNot.Save judges the current text, and its localized reason, if any,
        // drives the Save button's state.
        void UpdateSaveState() =>
            DisabledReason.SetPrimary(dialog, ReasonText.Of(LightingPresetWhyNot.Save(nameBox.Text), strings));

        nameBox.TextChanged += (_, _) => UpdateSaveState();
        // Runs once before showing so the prefilled name is judged before any typing.
        UpdateSaveState();
        // Focus and selection wait for Loaded because the box must be in the visual tree, and
        // selecting everything lets typing replace the suggested name.
        nameBox.Loaded += (_, _) =>
        {
            nameBox.Focus(FocusState.Programmatic);
            nameBox.SelectAll();
        };
        // Only the returned name is trimmed, while validation sees the raw text.
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary
            ? nameBox.Text.Trim()
            : null;
    }

    internal static async Task<bool> ConfirmDeleteAsync(XamlRoot xamlRoot, ILocalizedStrings strings, string name)
    {
        var dialog = new ContentDialog
        {
            Tag = "LightingPresetDeleteConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings.Format("Studio_LightingDeleteTitleFormat", name),
            Content = new TextBlock
            {
                Text = strings["Studio_LightingDeleteBody"],
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = strings["Studio_LightingDeleteConfirm"],
            CloseButtonText = strings["Studio_LightingDeleteKeep"],
            DefaultButton = ContentDialogButton.Close,
        };
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary;
    }
}
