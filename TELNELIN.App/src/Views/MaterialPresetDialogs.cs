using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.Views;

/// <summary>
/// The Material Studio's presets dialog: the saved material presets, the open material's settings to
/// save as a new named preset or into the picked one (renamed, or deleted), and the materials the
/// picked preset is applied to, each as a single planned merge (one push per material). The work runs
/// through <see cref="MaterialPresetDialogViewModel"/>; each button shows its why-not reason.
/// </summary>
internal static class MaterialPresetDialogs
{
    // One settings row: the chevron of a group and the tri-state tick with the row's label.
    private const string PickerRowTemplateXaml =
        "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
        "<StackPanel Orientation=\"Horizontal\" Margin=\"{Binding Indent}\">" +
        "<Button Content=\"{Binding ChevronGlyph}\" Visibility=\"{Binding ChevronVisibility}\"" +
        " Command=\"{Binding ToggleExpandCommand}\" FontFamily=\"Segoe Fluent Icons\" />" +
        "<CheckBox IsThreeState=\"True\" IsChecked=\"{Binding IsChecked, Mode=TwoWay}\" Content=\"{Binding Label}\" />" +
        "</StackPanel>" +
        "</DataTemplate>";

    /// <summary>Shows the presets for the studio's material; Apply merges the picked preset into the
    /// ticked materials. Nothing happens when the studio has closed, or the dialog is cancelled.</summary>
    internal static async Task ShowAsync(XamlRoot xamlRoot, ILocalizedStrings strings, CustomizePanelViewModel panel)
    {
        if (panel.Studio is not { } studio)
            return;
        var vm = await MaterialPresetDialogViewModel.OpenAsync(strings,
            App.Services.GetRequiredService<MaterialPresetLibraryService>(), panel, studio.Material, studio.DescribeFetcher);
        if (!ReferenceEquals(panel.Studio, studio))
            return;
        var list = new ListView { SelectionMode = ListViewSelectionMode.Single, MaxHeight = 200 };
        AutomationProperties.SetAutomationId(list, "MaterialPresetList");
        var name = new TextBox
        {
            PlaceholderText = strings["MaterialPreset_NamePlaceholder"],
            MaxLength = MaterialPresetLibraryService.MaxNameLength,
        };
        var settings = new ItemsControl { ItemTemplate = (DataTemplate)XamlReader.Load(PickerRowTemplateXaml) };
        var targets = new StackPanel();
        var saveNew = new Button { Content = strings["MaterialPreset_SaveNew"] };
        var saveEdited = new Button { Content = strings["MaterialPreset_SaveEdited"] };
        var delete = new Button { Content = strings["MaterialPreset_Delete"] };
        var dialog = new ContentDialog
        {
            Tag = "StudioMaterialPresets",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings["MaterialPreset_DialogTitle"],
            PrimaryButtonText = strings["MaterialPreset_Apply"],
            CloseButtonText = strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        list, name,
                        new TextBlock { Text = strings["MaterialPreset_SettingsHeader"] }, settings,
                        new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { saveNew, saveEdited, delete } },
                        new TextBlock { Text = strings["MaterialPreset_TargetsHeader"] }, targets,
                    },
                },
            },
        };

        // Each button follows its reason; the ticks and the name change them.
        void RefreshButtons()
        {
            DisabledReason.SetText(saveNew, ReasonText.Of(vm.SaveNewWhyNot, strings));
            DisabledReason.SetText(saveEdited, ReasonText.Of(vm.SaveEditedWhyNot, strings));
            DisabledReason.SetText(delete, ReasonText.Of(vm.DeleteWhyNot, strings));
            DisabledReason.SetPrimary(dialog, ReasonText.Of(vm.ApplyWhyNot, strings));
        }

        var showing = false;
        // Shows the view model's state after a pick or a library change.
        void Show()
        {
            showing = true;
            list.ItemsSource = vm.Presets.Select(preset => new TextBlock { Text = preset.Name, Tag = preset }).ToList();
            list.SelectedItem = (list.ItemsSource as List<TextBlock>)!.FirstOrDefault(item => item.Tag == vm.Picked);
            name.Text = vm.Name;
            vm.Picker.TicksChanged += (_, _) => RefreshButtons();
            settings.ItemsSource = vm.Picker.VisibleRows;
            targets.Children.Clear();
            foreach (var target in vm.Targets)
            {
                var box = new CheckBox { Content = target.Label, IsChecked = target.IsChecked };
                box.Click += (_, _) =>
                {
                    target.IsChecked = box.IsChecked == true;
                    RefreshButtons();
                };
                DisabledReason.SetText(box, ReasonText.Of(MaterialPresetWhyNot.Target(target.IsApplicable), strings));
                targets.Children.Add(box);
            }
            RefreshButtons();
            showing = false;
        }

        list.SelectionChanged += (_, _) =>
        {
            if (showing)
                return;
            vm.Pick((list.SelectedItem as FrameworkElement)?.Tag as MaterialPreset);
            Show();
        };
        name.TextChanged += (_, _) =>
        {
            vm.Name = name.Text;
            RefreshButtons();
        };
        saveNew.Click += (_, _) => { vm.SaveNew(); Show(); };
        saveEdited.Click += (_, _) => { vm.SaveEdited(); Show(); };
        delete.Click += (_, _) => { vm.Delete(); Show(); };
        Show();
        if (await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary)
            vm.Apply();
    }
}
