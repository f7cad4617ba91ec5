using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.Views;

/// <summary>
/// The Material Studio's presets dialog: the saved material presets that fit the open
/// material's shader, one of which is applied as a single planned merge (one push).
/// </summary>
internal static class MaterialPresetDialogs
{
    /// <summary>Lists the library's presets for the studio's material and applies the picked one.
    /// Nothing happens when the studio has closed, or the dialog is cancelled.</summary>
    internal static async Task ShowAsync(XamlRoot xamlRoot, ILocalizedStrings strings, CustomizePanelViewModel panel)
    {
        if (panel.Studio is not { } studio)
            return;
        var material = studio.Material;
        var family = material.View.Family;
        // Only presets with something left for this shader are offered.
        var presets = App.Services.GetRequiredService<MaterialPresetLibraryService>().GetAll()
            .Where(preset => MaterialPresetPlanner.AppliesTo(preset, family))
            .ToList();
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            MaxHeight = 320,
            ItemsSource = presets.Select(preset => new TextBlock { Text = preset.Name, Tag = preset }).ToList(),
        };
        AutomationProperties.SetAutomationId(list, "MaterialPresetList");
        var dialog = new ContentDialog
        {
            Tag = "StudioMaterialPresets",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings["MaterialPreset_DialogTitle"],
            PrimaryButtonText = strings["MaterialPreset_Apply"],
            CloseButtonText = strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
            Content = list,
        };
        // Apply waits for a picked preset, and says so while it waits.
        void RefreshApply()
        {
            var picked = list.SelectedItem is not null;
            dialog.IsPrimaryButtonEnabled = picked;
            ToolTipService.SetToolTip(dialog, ReasonText.Of(MaterialPresetWhyNot.Links(picked, presets.Count), strings));
        }
        list.SelectionChanged += (_, _) => RefreshApply();
        RefreshApply();
        if (await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary
            || list.SelectedItem is not FrameworkElement { Tag: MaterialPreset preset })
            return;
        material.MergeMaterialPresetPlan(MaterialPresetPlanner.Plan(preset, family));
    }
}
